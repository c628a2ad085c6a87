using System;
using System.Collections.Generic;
using System.Linq;

namespace AccountConfig.GACS.CommonFlow
{
    // Reconcile decision payload.
    internal readonly struct ReconcileDecision
    {
        /// <summary>
        /// A default-constructed struct holds the enum's zero value and a null target.
        /// </summary>
        public ReconcileAction Action { get; }

        // Only meaningful/read when Action == Promote; null otherwise.
        public string TargetServiceRecordId { get; }

        /// <summary>
        /// The target is not validated; callers pass null for every action except Promote.
        /// </summary>
        public ReconcileDecision(ReconcileAction action, string target)
        {
            Action = action;
            TargetServiceRecordId = target;
        }
    }

    // Pure, registry-free decision functions used by GacsCommonFlow, so the branching
    // can be unit-tested directly with fakes.
    internal static class GacsCommonDecisions
    {
        /// <summary>
        /// DecidePostLoginAction: decides what a caller must do with an incoming GACS
        /// client handle given the account's existing handle.
        ///
        /// Inputs are handle strings (null or empty meaning "absent").
        /// </summary>
        internal static PostLoginAction DecidePostLoginAction(string existingHandleString, string newHandleString)
        {
            // A blank new handle yields FirstEnroll even when an existing handle is present. For
            // example, ("h1", "") gives FirstEnroll, not ReplaceHandle.
            if (string.IsNullOrWhiteSpace(newHandleString))
            {
                return PostLoginAction.FirstEnroll;
            }

            if (string.IsNullOrWhiteSpace(existingHandleString))
            {
                return PostLoginAction.FirstEnroll;
            }

            // The comparison ignores case: ("AbC", "abc") gives ForceSync, while ("abc", "abd")
            // gives ReplaceHandle.
            if (!string.Equals(existingHandleString, newHandleString, StringComparison.OrdinalIgnoreCase))
            {
                // Handle is different -> replace it.
                return PostLoginAction.ReplaceHandle;
            }

            // Same handle -> Update (Sync only).
            return PostLoginAction.ForceSync;
        }

        /// <summary>
        /// DecideStoreAddAction: classifies the outcome of a store-config add.
        ///
        /// On a warm path (<paramref name="gacsClientHandle"/> non-empty) the add is
        /// confirmed only when both <paramref name="addedProviderExists"/> and
        /// <paramref name="addedStoreHasServiceRecordId"/> hold, which leads to
        /// <see cref="StoreAddAction.FetchPublicDocument"/>; otherwise
        /// <see cref="StoreAddAction.Skip"/>. On a cold path
        /// (<paramref name="gacsClientHandle"/> empty/null) an existing provider
        /// enrolls, an absent one skips.
        /// </summary>
        internal static StoreAddAction DecideStoreAddAction(string gacsClientHandle, bool addedProviderExists, bool addedStoreHasServiceRecordId)
        {
            if (!string.IsNullOrWhiteSpace(gacsClientHandle))
            {
                // Both flags must hold on the warm path. A provider that exists but whose added
                // store has no service record id still skips.
                if (!addedProviderExists || !addedStoreHasServiceRecordId)
                {
                    return StoreAddAction.Skip;
                }

                return StoreAddAction.FetchPublicDocument;
            }

            // Cold path: no handle yet.
            if (!addedProviderExists)
            {
                // On the cold path addedStoreHasServiceRecordId is never read; an existing
                // provider alone leads to Enroll.
                return StoreAddAction.Skip;
            }

            return StoreAddAction.Enroll;
        }

        /// <summary>
        /// DecideReconcile: pure SRID-selection/reconcile decision.
        ///
        /// KEEP the current SRID whenever it is non-empty, not excluded, present in
        /// the provider list and still GACS-configured. Otherwise scan
        /// <paramref name="orderedServiceRecordIds"/> in the given order for the FIRST
        /// GACS-configured store that is not excluded and not the current SRID, and
        /// PROMOTE it if found. Failing that, a present current SRID is kept pending
        /// until it is synced and then cleared; an absent SRID is cleared (or no-op if
        /// already empty).
        ///
        /// `isGacsConfigured` / `isSynced` are caller-supplied predicates so this
        /// stays pure. A ServiceRecordId present in
        /// <paramref name="excludeServiceRecordIds"/> never wins selection.
        /// </summary>
        internal static ReconcileDecision DecideReconcile(
            string currentSrid,
            IReadOnlyList<string> orderedServiceRecordIds,
            ISet<string> excludeServiceRecordIds,
            Func<string, bool> isGacsConfigured,
            Func<string, bool> isSynced)
        {
            // A null or blank current SRID never counts as excluded. The exclude set's comparer
            // comes from the caller; GacsCommonFlow passes an OrdinalIgnoreCase set.
            bool currentExcluded = !string.IsNullOrWhiteSpace(currentSrid)
                && excludeServiceRecordIds.Contains(currentSrid!);

            // Presence is checked case-insensitively. For example, current "ab" matches a listed
            // "AB".
            bool currentSridPresent = !string.IsNullOrWhiteSpace(currentSrid)
                && !currentExcluded // an excluded current SRID never gets "kept": fall through
                                    // to candidate evaluation over the rest of the list.
                                    && orderedServiceRecordIds.Any(s => string.Equals(s, currentSrid, StringComparison.OrdinalIgnoreCase));

            // KEEP whenever the current SRID is still a present, GACS-configured
            // store — irrespective of iteration order among other accounts.
            if (currentSridPresent && isGacsConfigured(currentSrid!))
            {
                // Keep wins before any candidate scan, so list order never displaces a valid
                // current SRID.
                return new ReconcileDecision(ReconcileAction.Keep, null);
            }

            // Promote the first eligible, non-excluded, GACS-configured candidate.
            foreach (var id in orderedServiceRecordIds)
            {
                // Blank ids, ids containing the literal "dummySRID" (case-sensitive match) and
                // excluded ids are never promoted.
                if (!string.IsNullOrWhiteSpace(id) && !id.Contains("dummySRID") && !excludeServiceRecordIds.Contains(id))
                {
                    // The current SRID is skipped because it already failed the Keep check above.
                    // For example, with current "B", list [A, B, C] and only C configured, the
                    // result is Promote C.
                    if (string.IsNullOrWhiteSpace(currentSrid) || !string.Equals(id, currentSrid, StringComparison.OrdinalIgnoreCase))
                    {
                        // isGacsConfigured is called only for candidates that pass the filters, in
                        // list order, and the scan stops at the first true.
                        if (isGacsConfigured(id))
                        {
                            return new ReconcileDecision(ReconcileAction.Promote, id);
                        }
                    }
                }
            }

            // A present-but-not-configured current SRID is kept until its sync
            // completes; once synced and still not configured, it is cleared.
            if (currentSridPresent)
            {
                // This is reached only when no candidate was promoted. For example, with current
                // "B" present but unconfigured and no other configured store, the result is
                // KeepPending while B is unsynced and Clear once it is synced.
                return isSynced(currentSrid!)
                    ? new ReconcileDecision(ReconcileAction.Clear, null)
                    : new ReconcileDecision(ReconcileAction.KeepPending, null);
            }

            // No present current SRID: there is nothing held to protect, so an absent
            // (or no-longer-present) SRID clears to empty.
            return string.IsNullOrWhiteSpace(currentSrid)
                ? new ReconcileDecision(ReconcileAction.Noop, null)
                : new ReconcileDecision(ReconcileAction.Clear, null);
        }
    }
}
