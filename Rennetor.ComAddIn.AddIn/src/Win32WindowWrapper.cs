/*
 * Wraps a raw native window handle as an IWin32Window so it can be passed as the owner to WinForms
 * calls such as Form.ShowDialog(IWin32Window). The handle is stored as given and is never checked
 * or released, so the wrapper does not own the window.
 */
using System;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Use this class to wrap a Win32 native window handle (MFC, ATL, VCL) 
    /// so that it will parent .NET windows properly.
    /// </summary>
    public class Win32WindowWrapper : IWin32Window
    {
        #region constructors

        /// <summary>
        /// Constructes a new wrapper around an unmanaged window handle
        /// </summary>
        /// <param name="handle">
        /// Handle to the unmanaged window
        /// </param>
        public Win32WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        #endregion

        #region interface
        /// <summary>
        /// Retrieves the window handle
        /// </summary>
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
        #endregion

        #region member vars
        private IntPtr _hwnd; // the Win32 window handle
        #endregion
    }
}
