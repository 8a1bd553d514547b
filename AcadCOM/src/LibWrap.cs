using System;
using System.Runtime.InteropServices;

namespace AcadCOM {
    /// <summary>
    /// Calls member functions exported from acdb18.dll by their mangled names, so each pointer
    /// passed must be a live native object of the type its mangled name expects. ThisCall passes
    /// that pointer as the hidden this argument.
    /// </summary>
    public class LibWrap {
        /// <summary>
        /// Função em acdb18.dll para obter o body do surface passado.
        /// </summary>
        /// <param name="ths">Ponteiro (AcDbSurface*) jogado para IntPtr.</param>
        /// <returns>Ponteiro (AcDbBody*) jogado para IntPtr.</returns>
        //?body@AcDbSurface@@UEBAPEAXXZ
        [DllImport("acdb18.dll", EntryPoint = "?body@AcDbSurface@@UEBAPEAXXZ", CallingConvention = CallingConvention.ThisCall)]
        public static extern IntPtr GetSurfBody(IntPtr ths);

        /// <summary>
        /// Função em acdb18.dll para definir o body do surface passado.
        /// </summary>
        /// <param name="ths">Ponteiro (AcDbSurface*) jogado para IntPtr.</param>
        /// <param name="bdyPtr">Ponteiro (AcDbBody*) jogado para IntPtr.</param>
        /// <returns>Status.</returns>
        // ?setBody@AcDbSurface@@UEAA?AW4ErrorStatus@Acad@@PEBX@Z 
        [DllImport("acdb18.dll", EntryPoint = "?setBody@AcDbSurface@@UEAA?AW4ErrorStatus@Acad@@PEBX@Z", CallingConvention = CallingConvention.ThisCall)]
        public static extern int CreateSurfBdy(IntPtr ths, IntPtr bdyPtr);
    }
}
