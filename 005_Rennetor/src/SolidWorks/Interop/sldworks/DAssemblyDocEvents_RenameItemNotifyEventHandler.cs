namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Receives the entity kind plus the old and new names as BSTRs.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_RenameItemNotifyEventHandler")]
  public delegate int DAssemblyDocEvents_RenameItemNotifyEventHandler(int EntityType, [MarshalAs(UnmanagedType.BStr)] string oldName, [MarshalAs(UnmanagedType.BStr)] string NewName);
}
