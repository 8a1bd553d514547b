/*
 * Parameterless handler signature for a change of the active document, returning int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();
}
