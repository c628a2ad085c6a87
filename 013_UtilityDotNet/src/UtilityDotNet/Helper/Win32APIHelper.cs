using System;
using System.Runtime.InteropServices;

namespace UtilityDotNet.Helper
{
    /// <summary>
    /// The Win32 calls CWAHelper makes to reach the logged-on user's token and hive.
    /// </summary>
    public static class Win32APIHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns nonzero on success, as the native BOOL.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int OpenProcessToken(IntPtr processHandle, uint desiredAccess, ref IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation, uint tokenInformationLength, out uint returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        /// <summary>
        /// Opens the hive of the user the calling thread impersonates. Returns the native error
        /// code, 0 on success.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegOpenCurrentUser(uint samDesired, out IntPtr phkResult);
    }
}
