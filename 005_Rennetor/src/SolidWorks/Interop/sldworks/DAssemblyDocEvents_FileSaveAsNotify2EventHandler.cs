namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// The file name crosses as a BSTR, so the signature must keep that marshaling.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_FileSaveAsNotify2EventHandler")]
  public delegate int DAssemblyDocEvents_FileSaveAsNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);
}
