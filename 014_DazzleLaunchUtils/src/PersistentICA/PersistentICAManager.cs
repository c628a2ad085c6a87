using System.Collections.Generic;
using Dazzle.BaseClassLibrary.PersistentICA;
using Dazzle.Logger;

namespace Dazzle.LaunchUtils.PersistentICA
{
    /// <summary>
    /// Ties the session manager's persistent ICA events (by session id) to the launch handlers
    /// (by resource), and counts the restarts of each resource up to
    /// Config.MaxRetryCountForPersistentICA.
    /// </summary>
    public class PersistentICAManager
    {
        private static readonly PersistentICAManager instance = new PersistentICAManager();
        /// <summary>
        /// The restart count of each resource id. It is guarded by a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, int> retries = new Dictionary<string, int>();

        public static PersistentICAManager Instance => instance;

        public void RegisterLaunchHandler(int ccmSessionId, PersistentICAHandler handler)
        {
            var ccmHandler = new CCMPersistentICAHandler();
            // The lambda captures the handler, so each session's events are answered for the
            // resource it was registered with.
            ccmHandler.OnPersistentICACCMEvent += (sender, e) => OnSessionEvent(handler, (PersistentICAEventArgs)e);
            CCMPersistentICAHandler.Add(ccmSessionId, ccmHandler);
            Tracer.PersistentICA.Trace($"Persistent ICA handler of {handler.ResourceName} registered for CCM session {ccmSessionId}");
        }

        private void OnSessionEvent(PersistentICAHandler handler, PersistentICAEventArgs e)
        {
            int count;
            lock (retries)
            {
                retries.TryGetValue(handler.ResourceId, out count);
                // A persisting session drops the count and raises no event, so the next stop
                // counts from one again.
                if (e.PersistentIcaEvent == PersistentICAEvent.PersistentICA_Persisting)
                {
                    retries.Remove(handler.ResourceId);
                    return;
                }
                // With a limit of 3, stops one to three raise events with CurrentRetryCount 1, 2
                // and 3. The fourth stop raises none and drops the count.
                if (count >= Config.MaxRetryCountForPersistentICA)
                {
                    Tracer.PersistentICA.Trace($"{handler.ResourceName}: {count} restarts done, not restarting");
                    retries.Remove(handler.ResourceId);
                    return;
                }
                retries[handler.ResourceId] = ++count;
            }
            // This runs outside the lock, so the handler's callback never runs while the lock is
            // held.
            e.ResourceId = handler.ResourceId;
            e.CurrentRetryCount = count;
            handler.RaiseEvent(this, e);
        }
    }
}
