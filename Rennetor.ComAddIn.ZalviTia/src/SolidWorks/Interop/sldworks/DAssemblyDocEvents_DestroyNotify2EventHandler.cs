/*
 * Handler signature that takes an int destroy type and returns an int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DAssemblyDocEvents_DestroyNotify2EventHandler(int DestroyType);
}
