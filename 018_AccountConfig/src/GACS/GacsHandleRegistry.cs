using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Dazzle;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Logger;
using Dazzle.Model;
using MeldeTo.CLI;

namespace AccountConfig.GACS
{
    /// <summary>
    /// Central on gacs handle management used across the account config service
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsHandleRegistry
    {
        /// <summary>
        /// Maps serviceRecordId/configUrl to gacs handle string
        /// </summary>
        internal static readonly Dictionary<string, string> GacsHandlesDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps intialized gacs handle object to corresponding gacs handle string
        /// </summary>
        internal static readonly Dictionary<string, IGacsClientHandleCLI> GacsHandleStringToGacsHandleObjDict = new Dictionary<string, IGacsClientHandleCLI>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reverse map gacs handle string to serviceRecordId
        /// </summary>
        internal static readonly Dictionary<string, string> HandleStringToServiceRecordId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tracks which gacs handle strings have an observer registered
        /// </summary>
        internal static readonly HashSet<string> ObservedHandleStrings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tracks which ServiceRecordId has enrollment in flight
        /// </summary>
        internal static readonly HashSet<string> EnrollingServiceRecordIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tracks which ServiceRecordId has store refresh in flight
        /// </summary>
        internal static readonly HashSet<string> RefreshingServiceRecordIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tracks ServiceRecordIds whose store has been tombstoned (deleted)
        /// </summary>
        internal static readonly HashSet<string> DeletedServiceRecordIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// tracks which ServiceRecordIds have been synced
        /// </summary>
        internal static readonly HashSet<string> SyncedServiceRecordIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tracks which ServiceRecordIds have an Add/EnrollStore chain in 
        /// flight, so handle eviction done by it can't race a handle RecordHandle publish.
        /// </summary>
        internal static readonly HashSet<string> AddingServiceRecordIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Backend IpcGeneration captured when an Add/EnrollStore chain was installed
        /// </summary>
        internal static readonly Dictionary<string, int> AddChainGeneration = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Backend ipcgeneration captured when the observer for a handle string was registered
        /// Lets a later Add/Enroll detect a stale observer from a prior backend lifetime
        /// (After a stable to latest flip the backend
        /// restarts at ipcgeneration 1, so a fresh Add echoes an ipcgeneration this map already
        /// holds; without the backend epoch the new chain would wrongly keep the old observer)
        /// </summary>
        internal static readonly Dictionary<string, int> ObservedHandleGeneration = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lock object for thread-safe access to shared maps
        /// </summary>
        internal static readonly object HandleMapLock = new();

        /// <summary>
        /// Resets all in-memory map state used for GACS handle tracking
        /// Intended for test isolation only and must not be called in production paths
        /// </summary>
        internal static void ResetForTest()
        {
            // Every map and set is cleared under the one lock so no reader sees a half-reset
            // registry; this clears the add-chain maps too, which the backend-flip reset keeps.
            lock (HandleMapLock)
            {
                GacsHandlesDict.Clear();
                GacsHandleStringToGacsHandleObjDict.Clear();
                HandleStringToServiceRecordId.Clear();
                ObservedHandleStrings.Clear();
                EnrollingServiceRecordIds.Clear();
                RefreshingServiceRecordIds.Clear();
                DeletedServiceRecordIds.Clear();
                SyncedServiceRecordIds.Clear();
                AddingServiceRecordIds.Clear();
                AddChainGeneration.Clear();
                ObservedHandleGeneration.Clear();
            }
        }

        /// <summary>
        /// Returns true when the serviceRecordId is currently tombstoned (deleted)
        /// Intended for test verification only
        /// </summary>
        internal static bool IsTombstonedForTest(string serviceRecordId)
        {
            lock (HandleMapLock)
            {
                return DeletedServiceRecordIds.Contains(serviceRecordId);
            }
        }

        /// <summary>
        /// Returns true when an observer has been registered for the given handle string.
        /// Intended for test verification only.
        /// </summary>
        internal static bool IsObserverRegisteredForTest(string handleString)
        {
            lock (HandleMapLock)
            {
                return ObservedHandleStrings.Contains(handleString);
            }
        }

        /// <summary>
        /// Retrieves the GACS handle object for a provider using serviceRecordId and configUrl as possible keys
        /// </summary>
        /// <returns>
        /// IGacsClientHandleCLI
        /// </returns>
        public static IGacsClientHandleCLI GetGacsHandle(IProvider provider)
        {
            Tracer.GACS.AOLogCriticalInfo($"GetGacsHandle called for ServiceRecordId: {provider.ServiceRecordId}, configUrl: {provider.ConfigURL}.");
            string handleString;
            IGacsClientHandleCLI gacsHandle;
            lock (HandleMapLock)
            {
                // The serviceRecordId key wins; configUrl is only tried when no non-blank string
                // is stored under the srId, and a blank or null key is never looked up.
                handleString = !string.IsNullOrWhiteSpace(provider.ServiceRecordId) &&
                               GacsHandlesDict.TryGetValue(provider.ServiceRecordId, out var value) ? value : string.Empty;
                if (string.IsNullOrWhiteSpace(handleString))
                {
                    handleString = !string.IsNullOrWhiteSpace(provider.ConfigURL) && GacsHandlesDict.TryGetValue(provider.ConfigURL, out value) ? value : string.Empty;
                }
                // Both lookups run in one lock hold so the string and the object it resolves to
                // come from the same map state.
                gacsHandle = !string.IsNullOrWhiteSpace(handleString) && GacsHandleStringToGacsHandleObjDict.TryGetValue(handleString, out var objValue) ? objValue : null;
            }

            // Logging stays outside the lock to keep the hold short; a null return here means
            // either no string or a string with no live object.
            if (string.IsNullOrWhiteSpace(handleString))
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "No GACS handle string found.");
            }
            else
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Retrieved GACS handle string: {handleString}.");
            }

            if (gacsHandle == null)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "No GACS handle object found.");
            }
            else
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Retrieved GACS handle object: {gacsHandle}.");
            }

            return gacsHandle;
        }
        /// <summary>
        /// Resolves the wrapper-produced (fresh) gacs handle string for a provider
        /// and reconciles any keying mismatch in memory ONLY
        /// This never calls back into the map owner (AccountConfigController) so it is safe to call while that owner holds its
        /// lock.
        /// </summary>
        internal static string ReconcileAndGetHandleString(IProvider provider)
        {
            // A null provider yields an empty string, the same value returned when no key matches.
            if (provider == null)
            {
                return string.Empty;
            }

            // The FTU url is resolved and normalized before taking the lock, so any registry read
            // happens without the map lock held.
            var ftu = provider.GetFtuUrl();
            if (string.IsNullOrWhiteSpace(ftu))
            {
                ftu = ConfigUtils.GetRawFtuUrlBySrIdFromRegistry(provider.ServiceRecordId);
            }
            var ftuNormalized = !string.IsNullOrWhiteSpace(ftu)
                ? AccountConfigController.NormalizeUrl(ftu)
                : null;

            var handleString = string.Empty;
            bool reconciled = false;
            lock (GACS.GacsHandleRegistry.HandleMapLock)
            {
                // Lookup order is serviceRecordId, then configUrl, then the normalized FTU url;
                // only the FTU hit writes anything back.
                if (!string.IsNullOrWhiteSpace(provider.ServiceRecordId) &&
                    GACS.GacsHandleRegistry.GacsHandlesDict.TryGetValue(provider.ServiceRecordId, out handleString) &&
                    !string.IsNullOrWhiteSpace(handleString))
                {
                    return handleString;
                }

                if (!string.IsNullOrWhiteSpace(provider.ConfigURL) &&
                    GACS.GacsHandleRegistry.GacsHandlesDict.TryGetValue(provider.ConfigURL, out handleString) &&
                    !string.IsNullOrWhiteSpace(handleString))
                {
                    return handleString;
                }

                // On an FTU-only hit the same string is copied under srId and configUrl so later
                // lookups by either key succeed without the FTU fallback.
                if (!string.IsNullOrWhiteSpace(ftuNormalized) &&
                    GACS.GacsHandleRegistry.GacsHandlesDict.TryGetValue(ftuNormalized, out handleString) &&
                    !string.IsNullOrWhiteSpace(handleString))
                {
                    if (!string.IsNullOrWhiteSpace(provider.ServiceRecordId))
                    {
                        GACS.GacsHandleRegistry.GacsHandlesDict[provider.ServiceRecordId] = handleString;
                    }

                    if (!string.IsNullOrWhiteSpace(provider.ConfigURL))
                    {
                        GACS.GacsHandleRegistry.GacsHandlesDict[provider.ConfigURL] = handleString;
                    }

                    reconciled = true;
                }
                else
                {
                    return string.Empty;
                }
            }

            // The reconcile log is written after the lock is released; the flag carries the
            // outcome out of the locked block.
            if (reconciled)
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"ReconcileAndGetHandleString: reconciled on-prem GACS handle from FtuUrl key " +
                    $"({UrlHandler.GetUrlForLogs(ftuNormalized)}) to serviceRecordId " +
                    $"({provider.ServiceRecordId}) / configUrl ({UrlHandler.GetUrlForLogs(provider.ConfigURL)}).");
            }

            return handleString;
        }

        /// <summary>
        /// Retrieves the GACS handle object for a serviceRecordId
        /// </summary>
        /// <returns>
        /// IGacsClientHandleCLI
        /// </returns>
        public static IGacsClientHandleCLI GetGacsHandle(string serviceRecordId)
        {
            Tracer.GACS.AOLogCriticalInfo($"GetGacsHandle called for ServiceRecordId: {serviceRecordId}.");
            string handleString;
            IGacsClientHandleCLI gacsHandle;
            lock (HandleMapLock)
            {
                // Only the serviceRecordId is used here; unlike the provider overload there is no
                // configUrl fallback.
                handleString = !string.IsNullOrWhiteSpace(serviceRecordId) &&
                               GacsHandlesDict.TryGetValue(serviceRecordId, out var value) ? value : string.Empty;
                gacsHandle = !string.IsNullOrWhiteSpace(handleString) && GacsHandleStringToGacsHandleObjDict.TryGetValue(handleString, out var objValue) ? objValue : null;
            }

            if (gacsHandle == null)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"No GACS handle object found for srID ({serviceRecordId}) with handle string: {handleString}.");
            }
            else
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Retrieved GACS handle object for srID ({serviceRecordId}) with handle string: {handleString}.");
                Tracer.GACS.AOLogCriticalInfo($"Gacs handle object for srID ({serviceRecordId}) is {gacsHandle}.");
            }

            return gacsHandle;
        }

        /// <summary>
        /// Adds or updates a GACS handle entry for a serviceRecordId or configUrl
        /// key is store config url or service record Id and value is the handle string received from GACS
        /// This method will be used for On-Prem Stores to repair UnEnrollment
        /// </summary>
        /// <returns>
        /// void
        /// </returns>
        public static void SetGacsHandle(string key, string value)
        {
            // Blank keys or values are ignored and only logged, so a blank can never overwrite an
            // existing mapping.
            if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
            {
                lock (HandleMapLock)
                {
                    // Only the key-to-string map is touched; the string's handle object and
                    // reverse srId mapping must be recorded separately for lookups to return an
                    // object.
                    GacsHandlesDict[key] = value;
                }
                Tracer.GACS.AOLogCriticalInfo($"SetGacsHandle: Added/Updated GACS handle for key: {key}, value: {value}.");
            }
            else
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"SetGacsHandle: Invalid key or value. Key: {key}, Value: {value}.");
            }
        }
        /// <summary>
        /// Returns serviceRecordId for a handle instance, or empty when mapping is unknown.
        /// </summary>
        public static string GetServiceRecordIdForHandle(IGacsClientHandleCLI handle)
        {
            // A null handle or one with a blank HandleString gives an empty srId rather than
            // throwing.
            var handleString = handle?.HandleString;
            if (string.IsNullOrWhiteSpace(handleString))
            {
                return string.Empty;
            }

            lock (HandleMapLock)
            {
                return HandleStringToServiceRecordId.TryGetValue(handleString, out var serviceRecordId)
                    ? serviceRecordId
                    : string.Empty;
            }
        }

        /// <summary>
        /// Marks a store as synced with the backend once a fresh per-SR handle 
        /// has been handed back
        /// </summary>
        public static void MarkStoreSynced(string serviceRecordId)
        {
            // A blank srId is ignored, so IsStoreSynced can never be true for it.
            if (string.IsNullOrWhiteSpace(serviceRecordId))
            {
                return;
            }

            lock (HandleMapLock)
            {
                SyncedServiceRecordIds.Add(serviceRecordId);
            }
        }

        /// <summary>
        /// Returns true when the store has already been synced with the backend,
        /// i.e. a client handle + a fresh gacs handle exist for it
        /// </summary>
        public static bool IsStoreSynced(string serviceRecordId)
        {
            if (string.IsNullOrWhiteSpace(serviceRecordId))
            {
                return false;
            }
            lock (HandleMapLock)
            {
                // Synced also requires a live srId key, so a store whose mapping was purged reads
                // as not synced even if the set still holds it.
                return SyncedServiceRecordIds.Contains(serviceRecordId) &&
                       GacsHandlesDict.ContainsKey(serviceRecordId);
            }
        }

        /// <summary>
        /// Records (or re-keys) the serviceRecordId/configUrl maps for a handle instance
        /// </summary>
        internal static void RecordHandle(string serviceRecordId, string configUrl, IGacsClientHandleCLI handle)
        {
            // Null handles and blank handle strings are dropped without touching any map.
            if (handle == null)
            {
                return;
            }

            var newHandleString = handle.HandleString;
            if (string.IsNullOrWhiteSpace(newHandleString))
            {
                return;
            }

            lock (HandleMapLock)
            {
                // Eviction only happens when the srId already maps to a different non-blank
                // string; re-recording the same string skips it.
                if (!string.IsNullOrWhiteSpace(serviceRecordId) &&
                    GacsHandlesDict.TryGetValue(serviceRecordId, out var existingHandleString) &&
                    !string.IsNullOrWhiteSpace(existingHandleString) &&
                    !string.Equals(existingHandleString, newHandleString, StringComparison.OrdinalIgnoreCase))
                {
                    // Stale handle string, store or SR deleted and re-added new
                    // Evict the old string ONLY when no surviving mapping still references it
                    var stillReferenced = false;
                    // Keys being re-pointed by this call (srId and configUrl) are skipped, so only
                    // other keys such as an FTU key can keep the old string alive.
                    foreach (var kvp in GacsHandlesDict)
                    {
                        if (string.Equals(kvp.Key, serviceRecordId, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(kvp.Key, configUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        if (string.Equals(kvp.Value, existingHandleString, StringComparison.OrdinalIgnoreCase))
                        {
                            stillReferenced = true;
                            break;
                        }
                    }
                    if (!stillReferenced)
                    {
                        // When nothing else references the old string, its object, reverse srId
                        // and observer flag go together so no orphaned observer state remains.
                        GacsHandleStringToGacsHandleObjDict.Remove(existingHandleString);
                        HandleStringToServiceRecordId.Remove(existingHandleString);
                        ObservedHandleStrings.Remove(existingHandleString);
                    }
                    // The srId drops out of the synced set whenever its string changes, even if
                    // the old string survives under another key.
                    SyncedServiceRecordIds.Remove(serviceRecordId);
                }

                // The object is stored even when both keys are blank, so it can exist with no key
                // pointing to it.
                GacsHandleStringToGacsHandleObjDict[newHandleString] = handle;
                if (!string.IsNullOrWhiteSpace(serviceRecordId))
                {
                    GacsHandlesDict[serviceRecordId] = newHandleString;
                    // The reverse map is only written when an srId is given, so
                    // GetServiceRecordIdForHandle returns empty for configUrl-only records.
                    HandleStringToServiceRecordId[newHandleString] = serviceRecordId;
                }
                if (!string.IsNullOrWhiteSpace(configUrl))
                {
                    GacsHandlesDict[configUrl] = newHandleString;
                }
            }
        }

        /// <summary>
        /// Evicts all map state bound to a stale handle string so a subsequent RecordHandle
        /// with a member for that string
        /// </summary>
        internal static void PurgeHandleString(string staleHandleString)
        {
            if (string.IsNullOrWhiteSpace(staleHandleString))
            {
                return;
            }

            lock (HandleMapLock)
            {
                // Unlike RecordHandle eviction this removes the string unconditionally, including
                // every key that still points to it.
                GacsHandleStringToGacsHandleObjDict.Remove(staleHandleString);
                HandleStringToServiceRecordId.Remove(staleHandleString);
                ObservedHandleStrings.Remove(staleHandleString);
                // gacs handle dict is keyed many ways (sr id, config url, ftu) to the
                // same string, so drop every key that mapped to the stale string
                var keysToRemove = new List<string>();
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws.
                foreach (var kvp in GacsHandlesDict)
                {
                    if (string.Equals(kvp.Value, staleHandleString, StringComparison.OrdinalIgnoreCase))
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                }
                foreach (var key in keysToRemove)
                {
                    GacsHandlesDict.Remove(key);
                }
            }
        }

        /// <summary>
        /// Drops all handle state bound to the previous GACS backend
        /// </summary>
        internal static void ResetForBackendFlip()
        {
            lock (HandleMapLock)
            {
                // Handle, observer and in-flight enroll/refresh state is dropped, but add-chain
                // and tombstone state is kept so running Add chains still see their captured
                // generation.
                GacsHandlesDict.Clear();
                GacsHandleStringToGacsHandleObjDict.Clear();
                HandleStringToServiceRecordId.Clear();
                ObservedHandleStrings.Clear();
                ObservedHandleGeneration.Clear();
                SyncedServiceRecordIds.Clear();
                EnrollingServiceRecordIds.Clear();
                RefreshingServiceRecordIds.Clear();
            }
        }

        /// <summary>
        /// Marks an Add/EnrollStore chain as running 
        /// for an srid along with the backend generation captured on that chain.
        /// </summary>
        internal static void MarkAddInFlight(string serviceRecordId, int backendGeneration)
        {
            // A blank srId is ignored; the generation is overwritten on each call, so a second
            // chain for the same srId replaces the first one's value.
            if (string.IsNullOrWhiteSpace(serviceRecordId))
            {
                return;
            }

            lock (HandleMapLock)
            {
                AddingServiceRecordIds.Add(serviceRecordId);
                AddChainGeneration[serviceRecordId] = backendGeneration;
            }
        }

        /// <summary>
        /// Clears Add-in-flight protection for a serviceRecordId
        /// once its add chain is complete.
        /// </summary>
        internal static void ClearAddInFlight(string serviceRecordId)
        {
            if (string.IsNullOrWhiteSpace(serviceRecordId))
            {
                return;
            }

            lock (HandleMapLock)
            {
                // Only the in-flight flag is cleared; the captured generation stays in
                // AddChainGeneration after the chain ends.
                AddingServiceRecordIds.Remove(serviceRecordId);
            }
        }

        /// <summary>
        /// True when any Add/EnrollStore chain is currently running
        /// </summary>
        internal static bool AnyAddInFlight()
        {
            lock (HandleMapLock)
            {
                return AddingServiceRecordIds.Count > 0;
            }
        }

        /// <summary>snapshot of the serviceRecordIds that currently 
        /// have an Add/EnrollStore chain running </summary>
        internal static List<string> SnapshotAddsInFlight()
        {
            lock (HandleMapLock)
            {
                // The copy is taken under the lock so callers can iterate it without holding the
                // lock or racing later adds.
                return new List<string>(AddingServiceRecordIds);
            }
        }

        /// <summary>
        /// Backend generation captured for an in-flight Add chain
        /// </summary>
        internal static int GetAddChainGeneration(string serviceRecordId)
        {
            if (string.IsNullOrWhiteSpace(serviceRecordId))
            {
                // -1 marks no recorded generation, for a blank srId or one never marked.
                return -1;
            }

            lock (HandleMapLock)
            {
                return AddChainGeneration.TryGetValue(serviceRecordId, out var generation)
                    ? generation
                    : -1;
            }
        }

        /// <summary>
        /// Records that an observer was registered for a gacs handle string tagged with the gacs backend generation it was registered on
        /// </summary>
        internal static void MarkObserverRegistered(string handleString, int backendGeneration)
        {
            if (string.IsNullOrWhiteSpace(handleString))
            {
                return;
            }

            lock (HandleMapLock)
            {
                ObservedHandleStrings.Add(handleString);
                // The generation is overwritten on re-registration, so it always reflects the
                // latest registration for the string.
                ObservedHandleGeneration[handleString] = backendGeneration;
            }
        }

        /// <summary>
        /// The backend generation the observer for handle string was
        /// registered on, or -1 when no observer is recorded for it.
        /// </summary>
        internal static int GetObserverGeneration(string handleString)
        {
            if (string.IsNullOrWhiteSpace(handleString))
            {
                return -1;
            }

            lock (HandleMapLock)
            {
                // -1 means no generation recorded; a purge removes the string from the observed
                // set but not from this map.
                return ObservedHandleGeneration.TryGetValue(handleString, out var generation)
                    ? generation
                    : -1;
            }
        }
    }
}
