namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Part version of the save-as handler; the name crosses as a BSTR.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_FileSaveAsNotify2EventHandler")]
  public delegate int DPartDocEvents_FileSaveAsNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);
}
