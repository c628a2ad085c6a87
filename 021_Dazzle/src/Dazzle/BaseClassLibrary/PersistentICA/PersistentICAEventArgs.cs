using System;

namespace Dazzle.BaseClassLibrary.PersistentICA
{
    /// <summary>
    /// What the session manager tells a persistent ICA handler about one session.
    /// </summary>
    public class PersistentICAEventArgs : EventArgs
    {
        public PersistentICAEventArgs(int ccmSessionId, PersistentICAEvent persistentIcaEvent)
        {
            CcmSessionId = ccmSessionId;
            PersistentIcaEvent = persistentIcaEvent;
        }

        public int CcmSessionId { get; }

        public PersistentICAEvent PersistentIcaEvent { get; }

        /// <summary>
        /// The resource whose session this is; set by the handler that receives the event.
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// How many times the session has been restarted so far.
        /// </summary>
        public int CurrentRetryCount { get; set; }
    }
}
