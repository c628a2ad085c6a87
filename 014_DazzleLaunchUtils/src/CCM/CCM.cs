using Dazzle.Logger;

namespace Dazzle.LaunchUtils.CCM
{
    /// <summary>
    /// Session commands of the session manager (CCMSDK) for the stores.
    /// </summary>
    public static class CCM
    {
        /// <summary>
        /// Disconnects every session of the current user; 0 on success.
        /// </summary>
        public static int DisconnectAllSessions(string icaPath)
        {
            return DisconnectUserSessions(icaPath, null, null);
        }

        /// <summary>
        /// Disconnects the sessions of the given user; 0 on success. Until the session manager
        /// wrapper (CCMviaCCMSDK) is joined here, no session is known and nothing is disconnected.
        /// </summary>
        public static int DisconnectUserSessions(string icaPath, string username, string domain)
        {
            Tracer.Launch.Trace("Disconnect sessions of {0}\\{1} (engine at {2}): no session known", domain, username, icaPath);
            return 0;
        }
    }
}
