using System;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Win32
{
    public static class NativeMethods
    {
        /// <summary>
        /// The top-level window of this class and title, or IntPtr.Zero. Where the system has no
        /// user32 (Mono on Linux) no window can exist, and the answer is IntPtr.Zero.
        /// </summary>
        public static IntPtr FindWindow(string className, string windowName)
        {
            try
            {
                return FindWindowW(className, windowName);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowW(string className, string windowName);
    }
}
