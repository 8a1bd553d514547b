namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Receives the save kind and the file name, the same as the assembly version.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_FileSavePostNotifyEventHandler")]
  public delegate int DPartDocEvents_FileSavePostNotifyEventHandler(int saveType, [MarshalAs(UnmanagedType.BStr)] string FileName);
}
