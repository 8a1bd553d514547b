/*
 * COM interface for an assembly document that switches editing mode and queries components; each
 * call goes through the runtime's COM layer by a fixed DispId.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [ComImport]
  [Guid("83A33D35-27C5-11CE-BFD4-00400513BB57")]
  public partial interface IAssemblyDoc
  {
    [DispId(27)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void EditAssembly();

    /// <summary>
    /// Information is passed by reference, so the call can write a value back into the caller's
    /// variable.
    /// </summary>
    [DispId(69)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int EditPart2([In] bool Silent, [In] bool AllowReadOnly, [In] ref int Information);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(117)]
    int GetComponentCount([In] bool ToplevelOnly);

    /// <summary>
    /// The component array comes back as a VARIANT exposed as object[], and callers must cast each
    /// element.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(118)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object[] GetComponents([In] bool ToplevelOnly);
  }
}
