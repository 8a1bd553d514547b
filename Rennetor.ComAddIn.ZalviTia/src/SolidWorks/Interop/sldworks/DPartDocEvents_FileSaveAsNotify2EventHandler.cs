/*
 * Handler signature for a part save-as that takes the file name as a BSTR and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_FileSaveAsNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);
}
