/*
 * COM interface for an attribute: it looks up a parameter by name and returns the attribute's
 * definition, both as IDispatch objects cast to interfaces.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [ComImport]
  [Guid("83A33D71-27C5-11CE-BFD4-00400513BB57")]
  public partial interface IAttribute
  {
    /// <summary>
    /// NameIn is sent as a BSTR, and the IDispatch result is exposed as the Parameter interface.
    /// </summary>
    [DispId(1)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    Parameter GetParameter([In] [MarshalAs(UnmanagedType.BStr)] string NameIn);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(5)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    AttributeDef GetDefinition();
  }
}
