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

        /// <summary>
        /// The callbacks handed to the session manager, kept alive as long as it may call them.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Delegate> subscribed = new System.Collections.Concurrent.ConcurrentDictionary<string, Delegate>();

        /// <summary>
        /// The session manager calls back on threads of its own; marked as background threads,
        /// they do not keep the program from ending (Mono waits for foreground threads at exit).
        /// </summary>
        private static void Background()
        {
            if (!System.Threading.Thread.CurrentThread.IsBackground)
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
            }
        }

        [DllImport(CCMSDK)]
        public static extern int CCMInitialize(string connectionName);

        [DllImport(CCMSDK)]
        public static extern int CCMUninitialize();

        public static int CCMSubscribeSessionStateEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMSessionEventCallbackFP)callback;
            CCMSessionEventCallbackFP wrapper = (c, a, b) => { Background(); target(c, a, b); };
            subscribed[nameof(CCMSubscribeSessionStateEvents)] = wrapper;
            return CCMSubscribeSessionStateEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeSessionStateEvents))]
        private static extern int CCMSubscribeSessionStateEventsNative(CCMSessionEventCallbackFP callback, IntPtr context);

        public static int CCMSubscribeApplicationEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMApplicationEventCallbackFP)callback;
            CCMApplicationEventCallbackFP wrapper = (c, a, b, d) => { Background(); target(c, a, b, d); };
            subscribed[nameof(CCMSubscribeApplicationEvents)] = wrapper;
            return CCMSubscribeApplicationEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeApplicationEvents))]
        private static extern int CCMSubscribeApplicationEventsNative(CCMApplicationEventCallbackFP callback, IntPtr context);

        public static int CCMSubscribeConnectionEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMConnectionEventCallbackFP)callback;
            CCMConnectionEventCallbackFP wrapper = (c, a, b) => { Background(); target(c, a, b); };
            subscribed[nameof(CCMSubscribeConnectionEvents)] = wrapper;
            return CCMSubscribeConnectionEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeConnectionEvents))]
        private static extern int CCMSubscribeConnectionEventsNative(CCMConnectionEventCallbackFP callback, IntPtr context);

        public static int CCMSubscribeSessionSharingEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMSessionSharingEventCallbackFP)callback;
            CCMSessionSharingEventCallbackFP wrapper = (c, a, b, d, e) => { Background(); target(c, a, b, d, e); };
            subscribed[nameof(CCMSubscribeSessionSharingEvents)] = wrapper;
            return CCMSubscribeSessionSharingEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeSessionSharingEvents))]
        private static extern int CCMSubscribeSessionSharingEventsNative(CCMSessionSharingEventCallbackFP callback, IntPtr context);

        public static int CCMSubscribeConnectionLeaseEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMConnectionLeaseEventCallbackFP)callback;
            CCMConnectionLeaseEventCallbackFP wrapper = (c, a, b, d, e, f, g, h) => { Background(); target(c, a, b, d, e, f, g, h); };
            subscribed[nameof(CCMSubscribeConnectionLeaseEvents)] = wrapper;
            return CCMSubscribeConnectionLeaseEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeConnectionLeaseEvents))]
        private static extern int CCMSubscribeConnectionLeaseEventsNative(CCMConnectionLeaseEventCallbackFP callback, IntPtr context);

        public static int CCMSubscribeAzureADSSOnEvents(Delegate callback, IntPtr context)
        {
            var target = (CCMAzureADSSOnEventCallbackFP)callback;
            CCMAzureADSSOnEventCallbackFP wrapper = (c, a, b, d, e, f) => { Background(); target(c, a, b, d, e, f); };
            subscribed[nameof(CCMSubscribeAzureADSSOnEvents)] = wrapper;
            return CCMSubscribeAzureADSSOnEventsNative(wrapper, context);
        }

        [DllImport(CCMSDK, EntryPoint = nameof(CCMSubscribeAzureADSSOnEvents))]
        private static extern int CCMSubscribeAzureADSSOnEventsNative(CCMAzureADSSOnEventCallbackFP callback, IntPtr context);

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
