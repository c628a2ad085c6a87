/*
 * Keeps LaunchHandler instances in one process-wide map keyed by resource id. A launcher registers
 * its handler with Add and subscribes to the events it cares about. The session manager's side
 * then finds the handler with GetLaunchHandler and passes each lease event to RaiseEvent.
 * RaiseEvent routes the event to exactly one of the four events.
 */
using System;
using System.Collections.Concurrent;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    /// <summary>
    /// The launch handler of one resource during a connection lease launch: turns the session
    /// manager's lease events into the launcher's next step. Registered by resource id; the last
    /// registration of a resource wins.
    /// </summary>
    public class LaunchHandler
    {
        /// <summary>
        /// The map is static and thread-safe, and Add assigns through the indexer, so registering
        /// the same resource id again replaces the earlier handler instead of throwing.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LaunchHandler> handlers = new ConcurrentDictionary<string, LaunchHandler>();

        public event EventHandler OnRaiseResumeIcaLaunch;
        public event EventHandler OnRaiseCLExpired;
        public event EventHandler OnSuccessfulTelemetryLaunch;
        public event EventHandler OnFailedTelemetryLaunch;

        public static void Add(string resourceId, LaunchHandler handler)
        {
            handlers[resourceId] = handler;
        }

        public static LaunchHandler GetLaunchHandler(string resourceId)
        {
            // A null id returns null before the map is touched, because
            // ConcurrentDictionary.TryGetValue throws on a null key.
            return resourceId != null && handlers.TryGetValue(resourceId, out LaunchHandler handler) ? handler : null;
        }

        public void RaiseEvent(LaunchTypeEventArgs args)
        {
            EventHandler handler;
            // Any value other than the first three, including CRDTelemetryLaunchFailed, is routed
            // to OnFailedTelemetryLaunch.
            switch (args.launchType)
            {
                case LaunchTypeEventArgs.LaunchTypeEvent.CRDLaunchCompleted:
                    handler = OnRaiseResumeIcaLaunch;
                    break;
                case LaunchTypeEventArgs.LaunchTypeEvent.CRDLaunchFailedInvalidSession:
                    handler = OnRaiseCLExpired;
                    break;
                case LaunchTypeEventArgs.LaunchTypeEvent.CRDTelemetryLaunchSucceeded:
                    handler = OnSuccessfulTelemetryLaunch;
                    break;
                default:
                    handler = OnFailedTelemetryLaunch;
                    break;
            }

            // The event is copied into a local first, so the null check and the call use the same
            // delegate even if a subscriber detaches in between; with no subscriber the event is
            // only traced.
            if (handler == null)
            {
                Tracer.ConnectionLeasing.Trace("No handler for {0}", args.launchType);
                return;
            }
            handler(this, args);
        }
    }
}
