/*
 * Handler signature for a part rename: takes an int entity type and the old and new names as
 * BSTRs, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_RenameItemNotifyEventHandler(int EntityType, [MarshalAs(UnmanagedType.BStr)] string oldName, [MarshalAs(UnmanagedType.BStr)] string NewName);
}
