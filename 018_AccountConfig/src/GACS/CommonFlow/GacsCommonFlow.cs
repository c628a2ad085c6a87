using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Model;
using LibGacsClientService.Net;

namespace AccountConfig.GACS.CommonFlow
{
    [SupportedOSPlatform("windows")]
    internal static class GacsCommonFlow
    {
        /// <summary>
        /// volatile so a list assigned by Initialize is visible to worker threads that read it
        /// without a lock.
        /// </summary>
        private static volatile ObservableCollection<IProvider>? providers;

        /// <summary>
        /// Both reconcile flags are read and written only under reconcileStateLock.
        /// </summary>
        private static bool reconcileInProgress;
        private static bool reconcileRequested;

        // OnBackendChanged coalescing state (rapid backend toggles must not stack
        // multiple concurrent re-hydrates). Same shape as the reconcile state above:
        // a request flag + an "in progress" worker flag so at most one re-hydrate worker
        // runs at a time, and any requests that arrive mid-run collapse into ONE more
        // pass.
        private static bool rehydrateInProgress;
        /// <summary>
        /// Both re-hydrate flags are read and written only under rehydrateStateLock.
        /// </summary>
        private static bool rehydrateRequested;

        // Cross-thread flip flag (OnBackendWillChange ... OnBackendChanged window).
        private static volatile bool _flipInProgress;

        // OnBackendWillChange defers (bounded) while an add is in flight.
        private const int WillChangeAddDrainTimeoutMs = 3000;
        /// <summary>
        /// With a 3000 ms timeout and a 50 ms poll, OnBackendWillChange polls at most 60 times.
        /// </summary>
        private const int WillChangeAddDrainPollMs = 50;

        internal static void Initialize(ObservableCollection<IProvider> providerList)
        {
            providers = providerList;
        }

        // Snapshot of the providers collection. A concurrent modification can throw
        // during enumeration; retry up to 3 times before returning an empty snapshot
        // (the caller's "no providers" path).
        private static List<IProvider> GetProvidersSnapshot()
        {
            var current = providers;
            // If Initialize has not run yet, this behaves like an empty provider list.
            if (current == null)
            {
                return new List<IProvider>();
            }

            // After 3 failed enumerations the snapshot is empty, and callers treat that as "no
            // providers" and skip their work.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var snapshot = new List<IProvider>();
                    foreach (var provider in current)
                    {
                        snapshot.Add(provider);
                    }

                    return snapshot;
                }
                catch (InvalidOperationException)
                {
                    // Collection changed during enumeration - retry.
                    continue;
                }
                catch (ArgumentException)
                {
                    // Same retry-then-empty contract.
                    continue;
                }
            }

            Tracer.GACS.Trace("GetProvidersSnapshot: providers collection kept changing during snapshot; returning empty snapshot.");
            return new List<IProvider>();
        }

        internal static void EnrollAllStoresAndRegisterObservers(bool forceRefresh = false)
        {
            if (!Config.IsCommonGacsLibraryFlowEnabled)
            {
                return;
            }

            try
            {
                var snapshot = GetProvidersSnapshot();
                // An empty snapshot also skips reconcile, so the persisted SRID is left as it is.
                if (snapshot.Count == 0)
                {
                    Tracer.GACS.Trace("EnrollAllStoresAndRegisterObservers: no providers to enroll.");
                    return;
                }

                foreach (var provider in snapshot)
                {
                    // Enrollment runs before reconcile so that IsStoreGacsConfigured sees the
                    // newly enrolled stores.
                    GacsConfigLifecycle.EnrollStoreAndRegisterObserver(provider);
                }

                // A stale persisted SRID must not survive past enrollment.
                ReconcileConfiguredStore();

                // A forced refresh also syncs the settings of the enrolled stores.
                if (forceRefresh)
                {
                    GacsConfigLifecycle.SyncGacsEnrolledStoresSettingsIfDue();
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"EnrollAllStoresAndRegisterObservers error: {ex}.");
            }
        }

        // Subscriber entry: a GACS config changed for serviceRecordId -> re-reconcile the
        // default store.
        internal static void OnGacsConfigChanged(string serviceRecordId)
        {
            try
            {
                if (!Config.IsCommonGacsLibraryFlowEnabled)
                {
                    return;
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"OnGacsConfigChanged: GACS config changed for srId ({serviceRecordId}); reconciling default store.");
                ReconcileConfiguredStore();
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"OnGacsConfigChanged error for srId ({serviceRecordId}): {ex}.");
            }
        }

        // Fires BEFORE the backend is flipped. Tears down the CURRENT (outgoing)
        // backend: Common -> Legacy removes the common configs; Legacy -> Common
        // deletes the legacy settings.
        internal static void OnBackendWillChange(bool oldIsCommon)
        {
            try
            {
                // Raise the flip flag BEFORE any cleanup; it stays raised until
                // OnBackendChanged drops it.
                BeginFlip();
                // Defer while an add is in flight, bounded by the timeout; a
                // straddling add is re-driven by the re-hydrate.
                var waited = 0;
                // This blocks the calling thread for up to about 3 s.
                while (GacsHandleRegistry.AnyAddInFlight() && waited < WillChangeAddDrainTimeoutMs)
                {
                    Thread.Sleep(WillChangeAddDrainPollMs);
                    waited += WillChangeAddDrainPollMs;
                }

                // The swap proceeds even with adds still in flight; the timeout bounds the wait
                // but does not cancel anything.
                if (GacsHandleRegistry.AnyAddInFlight())
                {
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"OnBackendWillChange: add(s) still in flight after {waited}ms defer; proceeding with the swap (straddling add is re-driven by re-hydrate).");
                }

                // oldIsCommon selects which backend is torn down: the outgoing one, not the
                // incoming one.
                if (oldIsCommon)
                {
                    GacsConfigLifecycle.RemoveAndDeleteAllCommonConfigsForFlipToLegacy();
                }
                else
                {
                    GacsConfigLifecycle.DeleteLegacySettingsForFlipToCommon();
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"OnBackendWillChange: outgoing backend cleaned up (isCommon={oldIsCommon}) ahead of the swap.");

            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"OnBackendWillChange error: {ex}.");
            }
        }

        // Fires AFTER the backend was flipped. Drops the flip flag, refreshes the
        // common-flow flag, starts/stops the legacy periodic refresh and always
        // requests a re-hydrate.
        internal static void OnBackendChanged(bool newIsCommon)
        {
            try
            {
                // Drop the flip flag first.
                EndFlip();
                // The flip flag is dropped before the flag refresh, so a reconcile queued from
                // here on is not discarded as superseded.
                ConfigUtils.RefreshCommonGacsFlowFlag(newIsCommon);

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"OnBackendChanged: backend swapped (isCommon={newIsCommon}, generation={GacsClientService.BackendGeneration}); re-hydrate requested.");

                if (newIsCommon)
                {
                    GacsHandler.StopLegacyPeriodicRefresh();
                }
                else
                {
                    // Fire-and-forget; a failure inside StartLegacyPeriodicRefresh is not observed
                    // by this catch.
                    _ = Task.Run(() => GacsHandler.StartLegacyPeriodicRefresh());
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"OnBackendChanged error: {ex}.");
            }
            finally
            {
                // Coalesced re-hydrate request, run on a worker thread so this
                // callback is not blocked by the provider walk.
                RequestRehydrate();
            }
        }

        // Coalesced worker trigger for the backend re-hydrate. Record the request,
        // and start a worker ONLY when none is running; the worker loops while more
        // requests arrive, so a burst of toggles collapses into ONE more pass.
        private static void RequestRehydrate()
        {
            lock (rehydrateStateLock)
            {
                // The request flag is set under the same lock the worker uses to decide whether to
                // exit, so a request made while a worker is finishing is never lost.
                rehydrateRequested = true;
                if (rehydrateInProgress)
                {
                    // A worker is already running (or about to pick up this request
                    // via its loop) — nothing more to do.
                    return;
                }

                rehydrateInProgress = true;
            }

            try
            {
                // Task.Run rarely throws, but if it does the catch below resets the flag so that a
                // later request can start a worker.
                _ = Task.Run(() => RehydrateWorker());
            }
            catch (Exception ex)
            {
                // Recover the in-progress flag so a future request still gets a worker.
                lock (rehydrateStateLock)
                {
                    rehydrateInProgress = false;
                }

                Tracer.GACS.Error($"RequestRehydrate: failed to start re-hydrate worker: {ex}.");
            }
        }

        // Worker loop: wait for a request, clear it, run ONE re-hydrate pass against
        // whatever the CURRENT backend is, repeat while more requests arrived during
        // the pass.
        private static void RehydrateWorker()
        {
            try
            {
                while (true)
                {
                    // Checking and clearing the request under the lock pairs with
                    // RequestRehydrate: a request that arrives mid-pass triggers exactly one more
                    // pass.
                    lock (rehydrateStateLock)
                    {
                        if (!rehydrateRequested)
                        {
                            // No work -> exit. Leaves rehydrateInProgress=false so the
                            // next RequestRehydrate restarts the worker.
                            rehydrateInProgress = false;
                            return;
                        }

                        rehydrateRequested = false;
                    }

                    try
                    {
                        // The in-flight adds are captured before ResetForBackendFlip, which runs
                        // next.
                        var straddled = GacsHandleRegistry.SnapshotAddsInFlight();
                        if (straddled.Count > 0)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RehydrateWorker: {straddled.Count} add(s) straddled the flip; re-enroll on the new backend re-drives them (an FTU add's pre-auth public-doc may re-persist at the next post-login refresh — reduced-guarantee until the library per-op backend pin lands).");
                        }

                        // The registry is reset before handles are cleared and enrollment runs, so
                        // re-enrollment starts from an empty registry.
                        GacsHandleRegistry.ResetForBackendFlip();

                        // Drop stale handles so reconcile is driven by the new backend's data.
                        GacsConfigLifecycle.ClearAllProviderHandlesForFlip(GetProvidersSnapshot());

                        // force-sync re-attach + reconcile to repopulate handles under
                        // the new backend.
                        EnrollAllStoresAndRegisterObservers(forceRefresh: true);
                    }
                    catch (Exception ex)
                    {
                        Tracer.GACS.Error($"RehydrateWorker iteration error: {ex}.");
                    }
                }
            }
            catch (Exception ex)
            {
                // This is reached only if something outside the per-iteration catch throws. The
                // flag is reset so that the worker can be restarted.
                lock (rehydrateStateLock)
                {
                    rehydrateInProgress = false;
                }

                Tracer.GACS.Error($"RehydrateWorker error: {ex}.");
            }
        }

        // A SRID write is dropped when a backend flip is in progress or the backend
        // generation changed since the reconcile pass started; the re-hydrate
        // re-drives the reconcile in that case.
        private static bool SridWriteSupersededByFlip(int genAtStart, string op)
        {
            // The flip flag covers a flip that is still under way. The generation check covers a
            // flip that both started and ended during this pass.
            if (_flipInProgress)
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "ReconcileConfiguredStore: dropping SRID " + op + " — a backend flip is in progress (the flip owns the SRID); re-hydrate will re-drive.");
                return true;
            }

            var genNow = GacsClientService.BackendGeneration;
            if (genNow == genAtStart)
            {
                return false;
            }

            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"ReconcileConfiguredStore: dropping SRID {op} — backend flipped during reconcile (gen {genAtStart} -> {genNow}); re-hydrate will re-drive.");
            return true;
        }

        // Flip-window raise/drop (see OnBackendWillChange / OnBackendChanged).
        internal static void BeginFlip()
        {
            _flipInProgress = true;
        }

        internal static void EndFlip()
        {
            _flipInProgress = false;
        }

        // Removes the configured-store SRID under sridWriteLock and returns the
        // captured value.
        internal static string CaptureAndClearSridForFlip()
        {
            // The read and the delete share sridWriteLock, so no reconcile write can land between
            // them.
            lock (sridWriteLock)
            {
                var current = GacsRegistryUtility.GetGACSConfiguredStoreSRID();
                GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
                return current;
            }
        }

        // Restores a captured SRID under sridWriteLock (no-op for an empty value).
        internal static void RestoreSridForFlip(string capturedSrid)
        {
            // Restoring a blank capture is skipped, so it never writes an empty SRID.
            if (string.IsNullOrWhiteSpace(capturedSrid))
            {
                return;
            }

            lock (sridWriteLock)
            {
                GacsRegistryUtility.SetGACSConfiguredStoreSRID(capturedSrid);
            }
        }

        // SRID-only writer: this writes solely GacsRegistryUtility's SRID.
        internal static void ReconcileConfiguredStore(string? excludeServiceRecordId = null)
        {
            if (!Config.IsCommonGacsLibraryFlowEnabled)
            {
                return;
            }

            // Coalesced async trigger. Record the request, and start a worker ONLY when
            // none is running; the worker loops while more triggers arrive (serialized,
            // latest wins). The exclude id is accumulated so a request arriving mid-run
            // keeps its intent.
            lock (reconcileStateLock)
            {
                reconcileRequested = true;
                // Excludes gathered from all requests are merged into the next pass and then
                // cleared. Each exclude therefore applies to one pass only.
                if (!string.IsNullOrWhiteSpace(excludeServiceRecordId))
                {
                    pendingExcludeServiceRecordIds.Add(excludeServiceRecordId!);
                }

                if (reconcileInProgress)
                {
                    // A worker is already running (or about to pick up this request
                    // via its loop) — nothing more to do.
                    return;
                }

                reconcileInProgress = true;
            }

            try
            {
                _ = Task.Run(() => ReconcileWorker());
            }
            catch (Exception ex)
            {
                // Recover the in-progress flag so a future request still gets a worker.
                lock (reconcileStateLock)
                {
                    reconcileInProgress = false;
                }

                Tracer.GACS.Error($"ReconcileConfiguredStore: failed to start reconcile worker: {ex}.");
            }
        }

        // Worker loop: wait for a request, snapshot+clear it, run one core pass, and
        // repeat while more requests arrived during the pass.
        private static void ReconcileWorker()
        {
            try
            {
                while (true)
                {
                    HashSet<string>? excludes;
                    lock (reconcileStateLock)
                    {
                        if (!reconcileRequested)
                        {
                            // No work -> exit. Leaves reconcileInProgress=false so the next
                            // ReconcileConfiguredStore restarts the worker.
                            reconcileInProgress = false;
                            return;
                        }

                        reconcileRequested = false;
                        // The copy is taken under the lock so that new requests can add excludes
                        // while the pass runs on the copy.
                        excludes = new HashSet<string>(pendingExcludeServiceRecordIds, StringComparer.OrdinalIgnoreCase);
                        pendingExcludeServiceRecordIds.Clear();
                    }

                    try
                    {
                        ReconcileConfiguredStoreCore(excludes!);
                    }
                    catch (Exception ex)
                    {
                        Tracer.GACS.Error($"ReconcileConfiguredStore error: {ex}.");
                    }
                }
            }
            catch (Exception ex)
            {
                lock (reconcileStateLock)
                {
                    reconcileInProgress = false;
                }

                Tracer.GACS.Error($"ReconcileConfiguredStore worker error: {ex}.");
            }
        }

        private static void ReconcileConfiguredStoreCore(HashSet<string> excludeServiceRecordIds)
        {
            var snapshot = GetProvidersSnapshot();
            if (snapshot.Count == 0)
            {
                Tracer.GACS.Trace("ReconcileConfiguredStore: no providers available; skipping.");
                return;
            }

            // Null providers and blank ids are dropped. Promotion preference follows the provider
            // collection's order.
            var orderedServiceRecordIds = snapshot
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.ServiceRecordId))
                .Select(p => p.ServiceRecordId!)
                .ToList();

            // Backend generation at the start of the pass, so a flip before the SRID
            // write drops the stale write.
            var genAtStart = GacsClientService.BackendGeneration;

            // This reads the SRID without sridWriteLock; any write later in this pass re-checks
            // for a flip under the lock.
            var currentSrid = GacsRegistryUtility.GetGACSConfiguredStoreSRID();
            var decision = GacsCommonDecisions.DecideReconcile(
                currentSrid,
                orderedServiceRecordIds,
                excludeServiceRecordIds,
                isGacsConfigured: GacsConfigLifecycle.IsStoreGacsConfigured,
                isSynced: GacsHandleRegistry.IsStoreSynced);

            switch (decision.Action)
            {
                case ReconcileAction.Promote:
                    lock (sridWriteLock)
                    {
                        // Here break leaves the whole switch, not just the lock, so a superseded
                        // promote skips both the log line and NotifyDefaultStoreReady.
                        if (SridWriteSupersededByFlip(genAtStart, "promote"))
                        {
                            break;
                        }
                        GacsRegistryUtility.SetGACSConfiguredStoreSRID(decision.TargetServiceRecordId!);
                    }

                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"ReconcileConfiguredStore: promoted store srId ({decision.TargetServiceRecordId}) as GACSConfiguredStoreSRID (previous: '{currentSrid}').");

                    // Wake any callers that were deferred waiting for the default SRID
                    // to become non-empty.
                    DefaultStoreReadyGate.NotifyDefaultStoreReady();
                    break;

                case ReconcileAction.Clear:
                    lock (sridWriteLock)
                    {
                        // A superseded clear likewise skips its log line.
                        if (SridWriteSupersededByFlip(genAtStart, "clear"))
                        {
                            break;
                        }
                        GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
                    }

                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"ReconcileConfiguredStore: cleared GACSConfiguredStoreSRID (previous: '{currentSrid}') - no GACS-configured store available.");
                    break;

                // Keep also notifies the gate, so work deferred while a valid SRID already existed
                // still runs.
                case ReconcileAction.Keep:
                    // Current SRID is present and still GACS-configured: leave it untouched.
                    Tracer.GACS.Trace($"ReconcileConfiguredStore: current SRID ({currentSrid}) is present and GACS-configured; no change.");

                    // An already-present SRID counts as "ready" from the gate's POV.
                    DefaultStoreReadyGate.NotifyDefaultStoreReady();
                    break;

                // KeepPending does not notify the gate: the SRID is unchanged and its store is not
                // yet confirmed configured.
                case ReconcileAction.KeepPending:
                    // Present but not yet synced: hold the SRID without writing the
                    // registry (previous value intact).
                    Tracer.GACS.Trace($"ReconcileConfiguredStore: current SRID ({currentSrid}) present but not yet synced; keeping until sync confirms GACS state.");
                    break;

                // This covers Noop; any other enum value would also land here.
                default:
                    // No GACS-configured store available.
                    Tracer.GACS.Trace("ReconcileConfiguredStore: no GACS-configured store available and SRID already empty.");
                    break;
            }
        }

        private static readonly object reconcileStateLock = new object();
        private static readonly HashSet<string> pendingExcludeServiceRecordIds =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Leaf lock guarding the GACSConfiguredStoreSRID write-throughs.
        private static readonly object sridWriteLock = new object();

        // Separate coalesce state for the OnBackendChanged re-hydrate.
        private static readonly object rehydrateStateLock = new object();
    }
}
