/*
 * Wraps the three user32 window-message calls the account flow uses, so they can be called on any
 * platform; off Windows, each returns the API's own failure value (0, a null handle, false)
 * without touching user32.
 */
using System;
using System.Runtime.InteropServices;

namespace AccountConfig
{
    /// <summary>user32 window messages. Where there is no user32 (not Windows) no window is ever found.</summary>
    public class NativeMethodsWrapper : INativeMethodsWrapper
    {
        public uint RegisterWindowMessage(string message)
        {
            // 0 is the value the API returns when registration fails.
            return IsWindows ? NativeRegisterWindowMessage(message) : 0;
        }

        public IntPtr FindWindow(string className, string windowName)
        {
            return IsWindows ? NativeFindWindow(className, windowName) : IntPtr.Zero;
        }

        public bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // The short-circuit means the native call is never made off Windows.
            return IsWindows && NativePostMessage(hWnd, msg, wParam, lParam);
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
        private static extern uint NativeRegisterWindowMessage(string message);

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        private static extern bool NativePostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
