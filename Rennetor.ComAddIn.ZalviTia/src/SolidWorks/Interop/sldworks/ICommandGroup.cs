/*
 * COM interface for setting up a command group: main icon and icon-list strings, the document
 * types to show in, toolbar and menu flags, and command items with their IDs. Every member calls
 * through a fixed DispId, and string properties cross as BSTRs in both directions.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  [ComImport]
  [Guid("FF545450-B559-400D-964C-A3811F209148")]
  public partial interface ICommandGroup
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    bool Activate();

    /// <summary>
    /// LargeMainIcon and SmallMainIcon each hold one string, separate from the LargeIconList and
    /// SmallIconList strings that follow; all four can be read and written.
    /// </summary>
    [DispId(5)]
    string LargeMainIcon { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(6)]
    string SmallMainIcon { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(7)]
    string LargeIconList { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(8)]
    string SmallIconList { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    /// <summary>
    /// ShowInDocumentType is held as a single int that can be read and written.
    /// </summary>
    [DispId(9)]
    int ShowInDocumentType { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

    /// <summary>
    /// HasToolbar and HasMenu are independent bool flags, and each can be read and written.
    /// </summary>
    [DispId(13)]
    bool HasToolbar { [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

    [DispId(14)]
    bool HasMenu { [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] [param: In] set; }

    /// <summary>
    /// ToolbarId has only a getter, so managed code cannot assign it.
    /// </summary>
    [DispId(16)]
    int ToolbarId { [DispId(16), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// CallbackFunction and EnableMethod are passed as strings, not delegates, together with a
    /// hint, a tooltip, an image-list index, a user ID and a menu/toolbar option; the call returns
    /// an int.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(18)]
    int AddCommandItem2([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] int Position, [In] [MarshalAs(UnmanagedType.BStr)] string HintString, [In] [MarshalAs(UnmanagedType.BStr)] string ToolTip, [In] int ImageListIndex, [In] [MarshalAs(UnmanagedType.BStr)] string CallbackFunction, [In] [MarshalAs(UnmanagedType.BStr)] string EnableMethod, [In] int UserID, [In] int MenuTBOption);

    /// <summary>
    /// The COM indexed property CommandID, read per CommandIndex.
    /// </summary>
    [DispId(20)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int get_CommandID([In] int CommandIndex);
  }
}
