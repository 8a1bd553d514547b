namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Part selection handler; it takes no arguments, so read the selection directly.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_NewSelectionNotifyEventHandler")]
  public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();
}
