/*
 * Declares a parameterless void delegate type and two structs that only hold unsigned flag
 * constants for opening and committing COM structured storage. No logic runs here.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools;
using SolidWorksTools.File;
using System.Runtime.InteropServices.ComTypes;
using Rennetor.ComAddIn.Base.DataModel;
using Rennetor.LiveLink.ApplicationsLaunching;
using Rennetor.SOLIDWORKS;
using System.Management;
using Rennetor.LiveLink;


namespace Rennetor.ComAddIn.ZalviTia
{
    // Delegates are being used here because C# doesn't support C++ style function pointers.
    public delegate void RennetorModelDocumentClosingHandler();

    /// <summary>
    /// The access values (0 to 2) and sharing values (0x10 to 0x40) sit in separate bit ranges, so
    /// one of each can be combined with bitwise OR. For example, STGM_READWRITE |
    /// STGM_SHARE_EXCLUSIVE gives 0x12.
    /// </summary>
    internal struct STGMConstants
    {
        internal const uint STGM_READ = 0;
        internal const uint STGM_WRITE = 1;
        internal const uint STGM_READWRITE = 2;

        internal const uint STGM_SHARE_DENY_NONE = 0X00000040;
        internal const uint STGM_SHARE_DENY_READ = 0X00000030;
        internal const uint STGM_SHARE_DENY_WRITE = 0X00000020;
        internal const uint STGM_SHARE_EXCLUSIVE = 0X00000010;

        internal const uint STGM_PRIORITY = 0X00040000;
        internal const uint STGM_CREATE = 0X00001000;
        internal const uint STGM_CONVERT = 0X00020000;
        /// <summary>
        /// STGM_FAILIFTHERE and STGM_DIRECT are zero, so they take effect whenever their
        /// alternatives are left out. Testing for them with &amp; always yields zero.
        /// </summary>
        internal const uint STGM_FAILIFTHERE = 0X00000000;
        internal const uint STGM_DIRECT = 0X00000000;
        internal const uint STGM_TRANSACTED = 0X00010000;
        internal const uint STGM_NOSCRATCH = 0X00100000;

        internal const uint STGM_NOSNAPSHOT = 0X00200000;
        internal const uint STGM_SIMPLE = 0X08000000;
        internal const uint STGM_DIRECT_SWMR = 0X00400000;
        internal const uint STGM_DELETEONRELEASE = 0X04000000;
    }

    /// <summary>
    /// STGC_DEFAULT is zero and the other commit flags are distinct powers of two, so they can be
    /// ORed together. For example, STGC_OVERWRITE | STGC_ONLYIFCURRENT is 3.
    /// </summary>
    internal struct tagSTGC
    {
        internal const uint STGC_DEFAULT = 0;
        internal const uint STGC_OVERWRITE = 1;
        internal const uint STGC_ONLYIFCURRENT = 2;
        internal const uint STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 4;
        internal const uint STGC_CONSOLIDATE = 8;
    }
}
