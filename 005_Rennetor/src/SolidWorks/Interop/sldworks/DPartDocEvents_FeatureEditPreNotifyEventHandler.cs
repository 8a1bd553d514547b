namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// The feature arrives as a late-bound IDispatch object and needs a cast before use.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_FeatureEditPreNotifyEventHandler")]
  public delegate int DPartDocEvents_FeatureEditPreNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object EditFeature);
}
