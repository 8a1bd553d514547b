namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Receives the new document as IDispatch, its type, and the template name.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_FileNewNotify2EventHandler")]
  public delegate int DSldWorksEvents_FileNewNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object NewDoc, int DocType, [MarshalAs(UnmanagedType.BStr)] string TemplateName);
}
