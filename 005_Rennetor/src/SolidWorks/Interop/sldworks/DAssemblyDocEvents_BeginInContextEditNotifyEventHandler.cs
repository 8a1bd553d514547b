namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Embedded type; the GUID and full name must match the library exactly or COM events will not
  /// bind.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_BeginInContextEditNotifyEventHandler")]
  public delegate int DAssemblyDocEvents_BeginInContextEditNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object docBeingEdited, int DocType);
}
