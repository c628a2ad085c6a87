using System;
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using Dazzle.Logger;

namespace AccountConfig.GACS.CommonFlow
{
    /// <summary>
    /// Defers a single action until the service account's DEFAULT store is ready.
    /// Readiness == GacsRegistryUtility.GetGACSConfiguredStoreSRID() is non-empty.
    /// Callers register a deferred action keyed by service record id. The action is
    /// queued until readiness is observed, either right away in RunWhenReady or when
    /// NotifyDefaultStoreReady() runs, at which point each queued action is drained
    /// exactly once through RunAction (a background task by default).
    ///
    /// Registration is last-wins per service record id: a later registration for the same
    /// id replaces the earlier one, so a single srId never drains twice.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class DefaultStoreReadyGate
    {
        /// <summary>
        /// Keys compare case-insensitively, so srIds that differ only in letter case share one slot
        /// and last-wins applies across them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Action> PendingActions =
            new ConcurrentDictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        // Readiness predicate. Internal so tests can replace it; production reads the
        // registry-backed configured SRID.
        internal static Func<bool> IsDefaultStoreReady =
            () => !string.IsNullOrWhiteSpace(GacsRegistryUtility.GetGACSConfiguredStoreSRID());

        // Runs the drained action off the caller's thread. Default = Task.Run; tests
        // may override it.
        internal static Action<Action> RunAction = (action) =>
        {
            // The task is discarded, so an exception thrown inside the action is not observed
            // here; Invoke's try/catch only covers scheduling the action.
            _ = System.Threading.Tasks.Task.Run(action);
        };

        /// <summary>
        /// Registers <paramref name="action"/> to be invoked once the default store SRID
        /// is non-empty, keyed by <paramref name="serviceRecordId"/>.
        ///
        /// The action is queued under the srId; a later RunWhenReady for the same srId
        /// overwrites the earlier entry (last-wins). If the default store is already
        /// ready, the entry is drained immediately.
        /// </summary>
        public static void RunWhenReady(string serviceRecordId, Action action)
        {
            // A null action is ignored without logging; nothing is queued.
            if (action == null)
            {
                return;
            }

            try
            {
                // A blank srId skips the queue entirely. If the store is not ready yet, the action
                // is dropped, and a later NotifyDefaultStoreReady will not run it.
                if (string.IsNullOrWhiteSpace(serviceRecordId))
                {
                    // No srId to key on: only ready when the SRID is already non-empty,
                    // in which case run now; otherwise nothing to register.
                    if (IsDefaultStoreReady())
                    {
                        Invoke(action);
                    }
                    return;
                }

                // Always queue first (last-wins via indexer assignment), then check
                // readiness, so a NotifyDefaultStoreReady() racing with this call
                // cannot leave the srId stranded in the queue.
                PendingActions[serviceRecordId] = action;

                // Only this srId is drained here; other pending entries wait for the next
                // NotifyDefaultStoreReady.
                if (IsDefaultStoreReady())
                {
                    // Drain removes with TryRemove, so if a concurrent notify also sees this
                    // entry, only the caller that wins the removal runs it. The action runs once.
                    Drain(serviceRecordId);
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"DefaultStoreReadyGate.RunWhenReady failed for srId ({serviceRecordId}): {ex.Message}.");
            }
        }

        /// <summary>
        /// Drains every queued action (each exactly once).
        /// Invoked from GacsCommonFlow.ReconcileConfiguredStore after a promotion or
        /// when the current default store is kept. Safe to call when the queue is empty.
        /// </summary>
        public static void NotifyDefaultStoreReady()
        {
            // The Keys property returns a snapshot, so entries registered after it is taken are
            // not drained by this call. Those entries rely on RunWhenReady's own readiness check
            // after queuing.
            foreach (var key in PendingActions.Keys)
            {
                Drain(key);
            }
        }

        // Removes the action for srId and hands it to RunAction, so the
        // (possibly long-running) action does not block the caller.
        private static void Drain(string serviceRecordId)
        {
            // The entry is removed before the action is invoked, so a second drain of the same
            // srId finds nothing and the action cannot run twice.
            if (PendingActions.TryRemove(serviceRecordId, out var action))
            {
                Invoke(action);
            }
        }

        private static void Invoke(Action action)
        {
            try
            {
                RunAction(action);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Tracer.GACS.Error($"DefaultStoreReadyGate: action invocation failed: {ex.Message}.");
            }
        }

        // Test seam: clear all queued deferrals and restore both seams to their
        // production defaults (mirroring the declared field initializers).
        internal static void ResetForTest()
        {
            // Actions still pending from an earlier test are discarded without being run.
            PendingActions.Clear();
            IsDefaultStoreReady =
                () => !string.IsNullOrWhiteSpace(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
            RunAction = (action) =>
            {
                _ = System.Threading.Tasks.Task.Run(action);
            };
        }
    }
}
