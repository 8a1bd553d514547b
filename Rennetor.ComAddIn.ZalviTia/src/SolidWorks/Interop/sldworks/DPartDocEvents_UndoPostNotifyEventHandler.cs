/*
 * Parameterless handler signature that runs after an undo and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_UndoPostNotifyEventHandler();
}
