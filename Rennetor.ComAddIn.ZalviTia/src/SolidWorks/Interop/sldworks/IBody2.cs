/*
 * COM interface for a body that gives counts and arrays of its faces, edges and vertices, and
 * covers selection, naming, material lookup and an update stamp. Each member is bound to a fixed
 * DispId and called through the runtime's COM layer. Array results arrive as VARIANTs mapped to
 * object[], and the caller must cast each element.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [Guid("3A075BFD-9962-4431-8321-7AF4903C55AD")]
  [ComImport]
  public partial interface IBody2
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    int GetFaceCount();

    /// <summary>
    /// On a reference typed as IBody2, this int-returning COM call is chosen instead of
    /// Object.GetType, so the result is an int and not a System.Type.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(102)]
    int GetType();

    [DispId(117)]
    bool Visible { [MethodImpl(MethodImplOptions.InternalCall), DispId(117)] get; }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(120)]
    int GetEdgeCount();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(125)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object[] GetEdges();

    [DispId(128)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool Select([In] bool Append, [In] int Mark);

    [DispId(129)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool DeSelect();

    [DispId(145)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetMaterialIdName2();

    /// <summary>
    /// The Name getter and setter share one DispId, and both directions marshal as a BSTR.
    /// </summary>
    [DispId(163)]
    string Name { [DispId(163), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(163), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    /// <summary>
    /// Unlike Select, which takes an int Mark, Select2 takes a SelectData interface object; both
    /// report the outcome as a bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(175)]
    bool Select2([In] bool Append, [In] [MarshalAs(UnmanagedType.Interface)] SelectData Data);

    [DispId(176)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int GetVertexCount();

    [DispId(177)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object[] GetVertices();

    [DispId(185)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object[] GetFaces();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(197)]
    int GetUpdateStamp();

    /// <summary>
    /// Unlike the other collection getters, this returns a single object rather than object[], so
    /// callers must cast or unpack it themselves.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(206)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object GetFeatures();
  }
}
