/*
 * Reads a CCM session's server name from the native ICA profile and returns it as a managed
 * string, or null when the call fails, releasing the native output buffer in a finally block.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Settings.Library
{
    static class CcmHelper
    {
        public static string GetConnectionName(uint ccmSessionId)
        {
            // Stays null unless the native call succeeds, so callers must handle a null name.
            string connectionName = null;
            IntPtr ppString = IntPtr.Zero;
            try
            {
                CCMResult result = NativeMethods.CCMGetIcaProfileString(ccmSessionId, CCMIcaProfileStringOption.ApplicationServersSection_ServerName, out ppString);
                if (result != CCMResult.Success)
                {
                    TraceModule<MyTraceModuleInstaller>.TraceError(TC.Get(), "Failed to get ConnectionName: [CcmSessionId: {0}, Error: {1}]", ccmSessionId, result);
                }
                else
                {
                    connectionName = Marshal.PtrToStringAnsi(ppString);
                }
            }
            finally
            {
                if (ppString != IntPtr.Zero)
                {
                    // Runs even when the call failed or threw, as long as a pointer came back.
                    Marshal.FreeCoTaskMem(ppString);
                }
            }

            return connectionName;
        }
    }
}
