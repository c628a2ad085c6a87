/*
 * Declares the Win32 functions and types used to create, flush and disconnect the channel's named
 * pipe, to query a process token and to get the desktop window. Each declaration with SetLastError
 * lets a caller read the failure code with Marshal.GetLastWin32Error right after the call.
 */
namespace Obrotro.RedirectionManager.Manager.Common
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// The Windows API declarations used for the virtual channel's named pipe and the parent window.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Declared as a class with sequential layout, so it is passed to native code by reference
        /// and a null argument passes a null pointer; nLength must hold the structure's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// Values follow the native numbering from TokenUser = 1, so members must not be reordered.
        /// </summary>
        internal enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeFileHandle CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode,
            uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut,
            SECURITY_ATTRIBUTES lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int FlushFileBuffers(SafeFileHandle hFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int DisconnectNamedPipe(SafeFileHandle hNamedPipe);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern int OpenProcessToken(IntPtr ProcessHandle, uint DesiredAccess, out SafeFileHandle TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern int GetTokenInformation(SafeFileHandle TokenHandle, uint TokenInformationClass,
            IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();
    }
}
