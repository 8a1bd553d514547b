/*
 * Handler signature for part documents that takes an int destroy type and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_DestroyNotify2EventHandler(int DestroyType);
}
