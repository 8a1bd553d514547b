/*
 * Parameterless handler signature for a part selection change, returning int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();
}
