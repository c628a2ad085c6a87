/*
 * Declares user32 P/Invoke signatures that let callers check a window handle's state and move a
 * window in the Z order.
 */
using System;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// The user32 window calls the program makes.
    /// </summary>
    public static class NativeMethodsWrapper
    {
        /// <summary>
        /// Zero is HWND_TOP, so passing it as hWndInsertAfter to SetWindowPos puts the window at
        /// the top of the Z order.
        /// </summary>
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;

        /// <summary>
        /// These are combinable bits: SWP_NOSIZE | SWP_NOMOVE (0x0003), cast to uint, changes only
        /// the Z order and ignores x, y, cx and cy.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// With SetLastError set, a caller can read the failure code through
        /// Marshal.GetLastWin32Error when this returns false.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
