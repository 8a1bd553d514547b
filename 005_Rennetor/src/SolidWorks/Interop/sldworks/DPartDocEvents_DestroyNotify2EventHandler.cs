namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Part version of the destroy handler; it also gets the destroy kind as an int.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_DestroyNotify2EventHandler")]
  public delegate int DPartDocEvents_DestroyNotify2EventHandler(int DestroyType);
}
