using System;
using System.Runtime.InteropServices;
using Obrotro.Settings.Library;

namespace Obrotro.CCM.ClientLibrary
{
    /// <summary>
    /// Managed face of the session manager SDK (CCMSDK.dll), over the exports that
    /// <see cref="NativeMethods"/> declares.
    /// </summary>
    internal static class CcmSdk
    {
        /// <summary>
        /// Reads one string of the session's ICA profile; <paramref name="value"/> is null when the lookup fails.
        /// </summary>
        public static CCMResult GetIcaProfileString(uint ccmSessionId, CCMIcaProfileStringOption option, out string value)
        {
            value = null;
            IntPtr ppString = IntPtr.Zero;
            try
            {
                CCMResult result = NativeMethods.CCMGetIcaProfileString(ccmSessionId, option, out ppString);
                if (result == CCMResult.Success)
                {
                    value = Marshal.PtrToStringAnsi(ppString);
                }

                return result;
            }
            finally
            {
                if (ppString != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(ppString);
                }
            }
        }
    }
}
