/*
 * Handler signature that takes the save-as file name, marshaled as a BSTR, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DAssemblyDocEvents_FileSaveAsNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);
}
