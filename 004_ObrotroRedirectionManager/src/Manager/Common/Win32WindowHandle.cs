/*
 * Wraps a raw window handle as an IWin32Window for Windows Forms calls that take an owner window.
 */
using System;
using System.Windows.Forms;

namespace Obrotro.RedirectionManager.Manager.Common
{
    public class Win32WindowHandle : IWin32Window
    {
        private IntPtr _hwnd;

        public Win32WindowHandle(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
