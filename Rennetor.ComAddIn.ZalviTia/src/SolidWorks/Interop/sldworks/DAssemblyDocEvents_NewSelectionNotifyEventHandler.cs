/*
 * Parameterless handler signature for a new-selection notification, returning int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();
}
