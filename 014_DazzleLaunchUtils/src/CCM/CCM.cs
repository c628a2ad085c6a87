using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dazzle.BaseClassLibrary.AADSSO;
using Dazzle.Logger;

namespace Dazzle.LaunchUtils.CCM
{
    /// <summary>
    /// Session manager commands of the launcher and the providers. Each command names the
    /// connection (the ICA client path) it works through; the first command for a connection
    /// initializes the session manager and subscribes its events, and that connection is kept for
    /// the process.
    /// </summary>
    public static class CCM
    {
        private static readonly Dictionary<string, CCMviaCCMSDK> connections = new Dictionary<string, CCMviaCCMSDK>();

        /// <summary>
        /// The session manager connection of this name, initialized and subscribed to its events.
        /// </summary>
        public static CCMviaCCMSDK GetConnection(string connectionName)
        {
            connectionName = connectionName ?? string.Empty;
            lock (connections)
            {
                if (!connections.TryGetValue(connectionName, out CCMviaCCMSDK connection))
                {
                    connection = new CCMviaCCMSDK(connectionName);
                    connection.SubscribeCCMEvents(true);
                    connections[connectionName] = connection;
                }
                return connection;
            }
        }

        /// <summary>
        /// Disconnects every active session. Returns 0, or the first failure code.
        /// </summary>
        public static int DisconnectAllSessions(string connectionName)
        {
            return DisconnectSessions(connectionName, session => true);
        }

        /// <summary>
        /// Disconnects the active sessions of one user (and domain, when given). Returns 0, or the
        /// first failure code.
        /// </summary>
        public static int DisconnectUserSessions(string connectionName, string username, string domain)
        {
            return DisconnectSessions(connectionName, session =>
                string.Equals(session.UserName, username, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(domain) || string.Equals(session.Domain, domain, StringComparison.OrdinalIgnoreCase)));
        }

        private static int DisconnectSessions(string connectionName, Func<CCMICASession, bool> select)
        {
            CCMviaCCMSDK connection = GetConnection(connectionName);
            if (connection.ccmInitializeResult != UnsafeNativeMethods.S_OK && connection.ccmInitializeResult != 65522)
            {
                return connection.ccmInitializeResult;
            }

            int result = connection.CCMEnumerateSessions(out ulong count, out IntPtr sessions);
            if (result != 0)
            {
                return result;
            }

            try
            {
                int size = Marshal.SizeOf(typeof(CCMICASession));
                for (int i = 0; i < (int)count; i++)
                {
                    var session = (CCMICASession)Marshal.PtrToStructure(new IntPtr(sessions.ToInt64() + (long)size * i), typeof(CCMICASession));
                    if (session.State == 0 && select(session))
                    {
                        Tracer.Launch.Trace("Disconnecting session {0} ({1})", session.SessionId, session.ApplicationName);
                        int disconnect = connection.CCMDisconnectSession(session.SessionId);
                        if (disconnect != 0 && result == 0)
                        {
                            result = disconnect;
                        }
                    }
                }
            }
            finally
            {
                UnsafeNativeMethods.CCMFreeICASession((int)count, sessions);
            }
            return result;
        }

        /// <summary>
        /// Reads one session attribute: count names and values, as arrays of ANSI strings that the
        /// caller frees with FreeCoTaskMem. Returns the session manager's result.
        /// </summary>
        public static int GetSessionAttribute(string connectionName, int attribute, out int count, out IntPtr keys, out IntPtr values)
        {
            count = 0;
            keys = IntPtr.Zero;
            values = IntPtr.Zero;
            try
            {
                GetConnection(connectionName);
                return UnsafeNativeMethods.CCMGetSessionAttributes(attribute, out count, out keys, out values);
            }
            catch (Exception e)
            {
                Tracer.AADSSO.Error(e, "GetSessionAttribute failed");
                return 65523;
            }
        }

        /// <summary>
        /// Hands the Azure AD access token (or the error JSON in its place) and nonce to the
        /// session that raised the ready event.
        /// </summary>
        public static void HandleAADSSOnEvent(object sender, EventArgs e, string transactionId, string accessToken, string aadNonce)
        {
            AADSSOCCMEventArgs args = e as AADSSOCCMEventArgs;
            if (args == null)
            {
                Tracer.AADSSO.Error($"TransactionID:{transactionId}. AAD SSO event without session.");
                return;
            }

            int result = UnsafeNativeMethods.CCMSetAzureADSSOnInfo(args.CcmSessionId, accessToken, aadNonce);
            Tracer.AADSSO.Trace($"TransactionID:{transactionId}. AAD SSO info set for CCM session {args.CcmSessionId}, device {args.AzureDeviceId}: result {result}");
        }

        /// <summary>
        /// Ends the connection lease session of a cancelled launch.
        /// </summary>
        public static void TerminateCLLaunch(long clSessionId)
        {
            try
            {
                int result = UnsafeNativeMethods.CCMTerminateConnectionLeaseSession(clSessionId);
                Tracer.ConnectionLeasing.Trace("TerminateConnectionLeaseSession {0}: {1}", clSessionId, result);
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "TerminateCLLaunch failed");
            }
        }
    }
}
