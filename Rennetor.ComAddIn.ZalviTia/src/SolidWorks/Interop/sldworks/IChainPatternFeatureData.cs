/*
 * COM interface that holds two read-write component references for a chain pattern, one per group,
 * each crossing COM as an IDispatch.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [Guid("732F374E-46D4-4E7E-9DFA-89572C0BDFBE")]
  [ComImport]
  public partial interface IChainPatternFeatureData
  {
    /// <summary>
    /// The getter and setter share DispId 9, and the assigned Component2 is passed in as an
    /// IDispatch; Group2PatternComponent below follows the same pattern on DispId 16.
    /// </summary>
    [DispId(9)]
    Component2 Group1PatternComponent { [DispId(9)] [return: MarshalAs(UnmanagedType.IDispatch)] [MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.IDispatch)] set; }

    [DispId(16)]
    Component2 Group2PatternComponent { [DispId(16)] [return: MarshalAs(UnmanagedType.IDispatch)] [MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(16), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.IDispatch)] set; }
  }
}
