/*
 * Handler signature for a new file: takes the new document as IDispatch, an int document type and
 * a BSTR template name, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DSldWorksEvents_FileNewNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object NewDoc, int DocType, [MarshalAs(UnmanagedType.BStr)] string TemplateName);
}
