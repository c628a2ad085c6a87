using System;

namespace AccountConfig
{
    /// <summary>The window-message calls the account flow makes to reach the receiver's window.</summary>
    public interface INativeMethodsWrapper
    {
        uint RegisterWindowMessage(string message);
        IntPtr FindWindow(string className, string windowName);
        bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
