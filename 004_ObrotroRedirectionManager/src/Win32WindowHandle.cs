/*
 * Wraps a raw window handle so it can be passed wherever Windows Forms expects an IWin32Window;
 * Handle returns the wrapped value.
 */
using System;
using System.Windows.Forms;

namespace Obrotro.RedirectionManager
{
    public class Win32WindowHandle : IWin32Window
    {
        private IntPtr _hwnd = default(IntPtr);

        public Win32WindowHandle(IntPtr hwnd)
        {
            this._hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get
            {
                return this._hwnd;
            }
        }
    }
}
