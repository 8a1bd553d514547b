using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace cswaddin
{
    /// <summary>
    /// COM structured storage (the third-party storage SolidWorks keeps inside a document).
    /// Only the methods the add-in calls are declared; the vtable order up to OpenStream is kept.
    /// </summary>
    [ComImport]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStream ppstm);

        void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out IStream ppstm);
    }

    /// <summary>
    /// IStream.Stat flags.
    /// </summary>
    public enum STATFLAG
    {
        STATFLAG_DEFAULT = 0,
        STATFLAG_NONAME = 1,
        STATFLAG_NOOPEN = 2
    }
}
