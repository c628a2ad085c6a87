/*
 * Wraps a raw window handle as an IWin32Window, so it can be passed as the owner to WinForms calls
 * such as MessageBox.Show.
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

        #region IWin32Window Members

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        #endregion
    }
}
