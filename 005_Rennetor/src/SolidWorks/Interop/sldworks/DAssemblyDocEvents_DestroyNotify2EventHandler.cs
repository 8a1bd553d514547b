namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Handler for the assembly destroy event; the int reports the destroy kind.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_DestroyNotify2EventHandler")]
  public delegate int DAssemblyDocEvents_DestroyNotify2EventHandler(int DestroyType);
}
