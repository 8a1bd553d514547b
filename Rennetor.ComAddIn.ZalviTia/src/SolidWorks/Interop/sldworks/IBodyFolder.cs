/*
 * COM interface for a body folder that gives its body count and returns its bodies as an object[]
 * unpacked from a VARIANT.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [ComImport]
  [Guid("BCB39259-F2AA-47FD-8099-065B095095AD")]
  public partial interface IBodyFolder
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(131075)]
    int GetBodyCount();

    [DispId(131076)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object[] GetBodies();
  }
}
