/*
 * Handler signature that takes an int command and an int user command, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DSldWorksEvents_CommandOpenPreNotifyEventHandler(int Command, int UserCommand);
}
