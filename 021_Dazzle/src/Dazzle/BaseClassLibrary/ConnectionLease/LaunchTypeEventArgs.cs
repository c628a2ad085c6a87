using System;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    /// <summary>
    /// What the session manager's connection lease events ask of a resource's launch handler.
    /// </summary>
    public class LaunchTypeEventArgs : EventArgs
    {
        public enum LaunchTypeEvent
        {
            /// <summary>The lease launch did not happen: go on with the ICA file launch.</summary>
            CRDLaunchCompleted,
            /// <summary>The lease is expired or invalid: reconnect to the workspace.</summary>
            CRDLaunchFailedInvalidSession,
            CRDTelemetryLaunchSucceeded,
            CRDTelemetryLaunchFailed
        }

        public LaunchTypeEvent launchType;

        public string errorCode;
    }
}
