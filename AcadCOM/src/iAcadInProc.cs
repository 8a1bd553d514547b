using System;
using System.Runtime.InteropServices;

namespace AcadCOM
{
    /// <summary>
    /// Note the AC DLL uses the Dispatch Interface, or IDispatch interface, 
    /// which can be used by scripting languages as well.
    /// </summary>
    [Guid("E9D2AE31-6B0C-400a-B36F-7CD9F339F9D2")]
    public interface iAcadInProc
    {
        /// <summary>
        /// DispId values fix each member's dispatch identity for late-bound callers; renumbering or
        /// reusing one silently redirects existing scripts to a different method.
        /// </summary>
        [DispId(1)]
        void Execute(string param);

        /// <summary>
        /// Every member except Execute also returns status through an out parameter, so callers
        /// must read both values.
        /// </summary>
        [DispId(2)]
        long AnalyzeGeometry(out string filename, out int status);

        [DispId(3)]
        long UpdateEquation(string name, string value, out int status);

        /// <summary>
        /// DocType is passed as a plain int, so callers must use the numeric code directly.
        /// </summary>
        [DispId(4)]
        long OpenModel(string modelname, int DocType, out int status);

        [DispId(5)]
        long SaveModel(string filename, out int status);

        [DispId(6)]
        long Close(out int status);

        [DispId(7)]
        long Quit(out int status);

        /// <summary>
        /// get the Geometry Units
        /// </summary>
        [DispId(8)]
        long getGeomunit(int type, out string unit, out int status);
    }
}
