using System;
using System.Runtime.InteropServices;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// The session manager's exports (CCMSDK.dll; libCCMSDK.so under Mono through the dllmap).
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        private const string CCMSDK = "CCMSDK.dll";

        public const int S_OK = 0;

        [DllImport(CCMSDK)]
        public static extern int CCMInitialize(string connectionName);

        [DllImport(CCMSDK)]
        public static extern int CCMUninitialize();

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeSessionStateEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeApplicationEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeConnectionEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeSessionSharingEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeConnectionLeaseEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMSubscribeAzureADSSOnEvents([MarshalAs(UnmanagedType.FunctionPtr)] Delegate callback, IntPtr context);

        [DllImport(CCMSDK)]
        public static extern int CCMGetApplicationInfo(int applicationId, out IntPtr applicationInfo);

        [DllImport(CCMSDK)]
        public static extern int CCMFreeICAApplication(int count, IntPtr applications);

        [DllImport(CCMSDK)]
        public static extern int CCMFreeICASession(int count, IntPtr sessions);

        [DllImport(CCMSDK)]
        public static extern int CCMEnumerateApplications(out ulong numberOfApplications, out IntPtr applications);

        [DllImport(CCMSDK)]
        public static extern int CCMEnumerateSessions(out ulong numberOfSessions, out IntPtr sessions);

        [DllImport(CCMSDK)]
        public static extern int CCMLaunchApplicationViaConnectionLeaseW(int numberOfNameValuePair, IntPtr nameValuePairs, IntPtr sessionHandle);

        [DllImport(CCMSDK)]
        public static extern int CCMDisconnectSession(long sessionId);

        [DllImport(CCMSDK)]
        public static extern int CCMTerminateApplication(long sessionId);

        [DllImport(CCMSDK)]
        public static extern int CCMLogoffSession(long sessionId);

        [DllImport(CCMSDK)]
        public static extern int CCMTerminateConnectionLeaseSession(long sessionId);

        [DllImport(CCMSDK)]
        public static extern int CCMGetSessionAttributes(int attribute, out int count, out IntPtr keys, out IntPtr values);

        [DllImport(CCMSDK)]
        public static extern int CCMSetAzureADSSOnInfo(int ccmSessionId, string accessToken, string aadNonce);
    }
}
