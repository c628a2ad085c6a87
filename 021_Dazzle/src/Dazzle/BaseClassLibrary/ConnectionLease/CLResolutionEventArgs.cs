using System;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    /// <summary>
    /// Progress of a connection lease resolution, for the launch's progress UI.
    /// </summary>
    public class CLResolutionEventArgs : EventArgs
    {
        public enum CLResolutionState
        {
            CLInProgress,
            CLCompleted,
            INSTANT_LAUNCH_DISCONTINUED,
            INSTANT_LAUNCH_CACHE_SESSION_DISCARDED
        }

        public CLResolutionState state;
    }
}
