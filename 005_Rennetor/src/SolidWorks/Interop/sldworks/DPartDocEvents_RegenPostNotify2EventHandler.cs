namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// The stop feature is passed as IDispatch; callers must cast it.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_RegenPostNotify2EventHandler")]
  public delegate int DPartDocEvents_RegenPostNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object stopFeature);
}
