/*
 * Handler signature that takes an int command and an int reason, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DSldWorksEvents_CommandCloseNotifyEventHandler(int Command, int reason);
}
