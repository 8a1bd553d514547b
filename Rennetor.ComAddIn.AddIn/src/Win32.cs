/*
 * Collects P/Invoke declarations for user32 window, z-order, message and menu functions together
 * with the constants they take. Callers pair them: GetWindow walks related windows using a GW_
 * value, SetWindowPos moves or reorders a window with SWP_ flags, and GetWindowRect fills a RECT.
 * GetMenuItemCount, together with GetMenuString and MF_BYPOSITION, reads menu item text by index.
 * For functions declared with SetLastError=true, Marshal.GetLastWin32Error reports the cause after
 * a failure.
 */
using System;
using System.Runtime.InteropServices;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Holds only constants, static externs and a struct. HWND_BOTTOM is an int, so it must be
    /// wrapped, as in new IntPtr(Win32.HWND_BOTTOM), to pass as the hWndInsertAfter argument of
    /// SetWindowPos. The StringBuilder given to GetMenuString needs a capacity of at least
    /// nMaxCount characters, since the native call writes up to that many.
    /// </summary>
    public class Win32
    {
        /* GetWindow specific constants */
        /// <summary>Handle to the window of the same type highest in the z-order</summary>
        public const uint GW_HWNDFIRST  = 0;

        /// <summary>Handle to the window of the same type lowest in the z-order</summary>
        public const uint GW_HWNDLAST   = 1;

        /// <summary>Handle to the window below the given window in the z-order</summary>
        public const uint GW_HWNDNEXT   = 2;

        /// <summary>Handle to the window above the given window in the z-order</summary>
        public const uint GW_HWNDPREV   = 3;
        
        /// <summary>Handle to the owner window</summary>
        public const uint GW_OWNER      = 4;
        
        /// <summary>Handle to the child window at the top of the z-order</summary>
        public const uint GW_CHILD      = 5;

        /// <summary>Places the window at the bottom of the z-order</summary>
        public const int HWND_BOTTOM    = 1;

        /// <summary>Ignore the cx and cy params and retain the current width and height</summary>
        public const uint SWP_NOSIZE    = 0x0001;

        /// <summary>Ignore the X and Y params and retain the current position</summary>
        public const uint SWP_NOMOVE    = 0x0002;

        /// <summary>Show window</summary>
        public const uint SWP_SHOWWINDOW = 0x0040;
        
        // not used constants
        const uint SWP_NOZORDER         = 0x0004;
        /// <summary>
        /// The SWP values are separate bits that are combined with OR. For example, SWP_NOSIZE |
        /// SWP_NOMOVE | SWP_SHOWWINDOW is 0x0043, which shows a window and keeps its size and
        /// position. The constants in this group have no access modifier, so they are private to
        /// this class.
        /// </summary>
        const uint SWP_NOREDRAW         = 0x0008; 
        const uint SWP_NOACTIVATE       = 0x0010;
        const uint SWP_FRAMECHANGED     = 0x0020; /* The frame changed: send WM_NCCALCSIZE */
        const uint SWP_HIDEWINDOW       = 0x0080;
        const uint SWP_NOCOPYBITS       = 0x0100;
        const uint SWP_NOOWNERZORDER    = 0x0200; /* Don't do owner Z ordering */
        const uint SWP_NOSENDCHANGING   = 0x0400; /* Don't send WM_WINDOWPOSCHANGING */


        /* Win32 Function Declarations */

        /// <summary>Retrieves a window that has the given relationship to a window</summary>
        /// <param name="hWnd">Windows Handle</param>
        /// <param name="uCmd">Relationship between the given window and the one retrieved</param>
        /// <returns>Handle of the retrieved window</returns>
        [DllImport("user32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        public static extern IntPtr GetWindow (IntPtr hWnd, uint uCmd);

        /// <summary>Sets the size, position and Z-order of the window</summary>
        /// <param name="hWnd">Windows handle</param>
        /// <param name="hWndInsertAfter">handle of the window to precede in the z-order</param>
        /// <param name="X">x coor</param>
        /// <param name="Y">y coor</param>
        /// <param name="cx">new window width</param>
        /// <param name="cy">new window height</param>
        /// <param name="uFlags">window sizing and positioning flags</param>
        /// <returns>Succession if the function's action was successful</returns>
        [DllImport("user32.dll", SetLastError=true, 
             CallingConvention=CallingConvention.StdCall)]
        public static extern int SetWindowPos(
                IntPtr hWnd, 
                IntPtr hWndInsertAfter, 
                int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>Sends a command to a window asking it to do something</summary>
        /// <param name="hwnd">Target window</param>
        /// <param name="Msg">Command ID</param>
        /// <param name="wParam">Argument</param>
        /// <param name="lParam">Argument</param>
        /// <returns>Result of the message processing</returns>
        [DllImport("user32.dll", SetLastError=true, 
             CallingConvention=CallingConvention.StdCall)]
        public static extern int SendMessage( 
                IntPtr hwnd, uint Msg, int wParam, int lParam);

        /// <summary>Updates a window</summary>
        /// <param name="wnd">Window handle</param>
        /// <returns>Succession if the function's action was successful</returns>
        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr wnd);

        /// <summary>GetMenuString flag: uItem is a zero-based position</summary>
        public const uint MF_BYPOSITION = 0x0400;

        /// <summary>Window rectangle in screen coordinates</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// The field order must match the native RECT, which the Sequential layout relies on.
            /// Right and bottom lie just past the window, so width is right minus left; for
            /// example, left 100 and right 500 give 400.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>Number of items in a menu, -1 on failure</summary>
        [DllImport("user32.dll")]
        public static extern int GetMenuItemCount(IntPtr hMenu);

        /// <summary>Copies the text of a menu item; returns the number of characters copied</summary>
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        public static extern int GetMenuString(IntPtr hMenu, uint uIDItem, System.Text.StringBuilder lpString, int nMaxCount, uint uFlag);

        /// <summary>Parent or owner window</summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>Bounding rectangle of a window</summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);
    }
}
