namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Counterpart of the begin event; same parameters, sent when in-context editing ends.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_EndInContextEditNotifyEventHandler")]
  public delegate int DAssemblyDocEvents_EndInContextEditNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object docBeingEdited, int DocType);
}
