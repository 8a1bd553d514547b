namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Raised after an undo in a part, with no arguments.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_UndoPostNotifyEventHandler")]
  public delegate int DPartDocEvents_UndoPostNotifyEventHandler();
}
