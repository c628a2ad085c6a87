using System;
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using MeldeTo.CLI;
using Dazzle;
using Dazzle.Logger;

namespace AccountConfig
{
    /// <summary>
    /// Represents a stored GACS client handle with its original managed object (if available)
    /// </summary>
    public class StoredGacsHandle
    {
        public IGacsClientHandleCLI OriginalHandle { get; set; }
        public string StringRepresentation { get; set; }

        public StoredGacsHandle(IGacsClientHandleCLI originalHandle, string stringRepresentation)
        {
            OriginalHandle = originalHandle;
            StringRepresentation = stringRepresentation;
        }
    }

    /// <summary>
    /// Static storage for GACS client handles with dual lookup capabilities by ISA service record and URL
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsClientHandleStorage
    {
        // Static collections to store GACS client handles
        private static readonly ConcurrentDictionary<string, StoredGacsHandle> _gacsClientHandlesByServiceRecord = new ConcurrentDictionary<string, StoredGacsHandle>();
        /// <summary>
        /// Keys here are lowercased host names produced by NormalizeUrl, so different URLs on one
        /// host share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, StoredGacsHandle> _gacsClientHandlesByUrl = new ConcurrentDictionary<string, StoredGacsHandle>();

        /// <summary>
        /// Stores a GACS client handle associated with a service record ID (string representation)
        /// </summary>
        /// <param name="serviceRecordId">The ISA service record ID</param>
        /// <param name="clientHandle">The GACS client handle to store as string</param>
        public static void StoreClientHandleByServiceRecord(string serviceRecordId, string clientHandle)
        {
            // Empty or null arguments are logged and dropped; nothing is stored and no exception
            // is thrown.
            if (!string.IsNullOrEmpty(serviceRecordId) && !string.IsNullOrEmpty(clientHandle))
            {
                Tracer.GACS.Trace($"Storing GACS client handle for service record: {serviceRecordId}");
                // No managed object is kept, so GetOriginalClientHandleByServiceRecord returns
                // null for this entry even though the string lookup succeeds.
                var storedHandle = new StoredGacsHandle(null, clientHandle);
                // A second store for the same id replaces the earlier entry; the previous
                // StoredGacsHandle is discarded without any cleanup here.
                _gacsClientHandlesByServiceRecord.AddOrUpdate(serviceRecordId, storedHandle, (key, oldValue) => storedHandle);
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully stored GACS client handle for service record: {serviceRecordId}");
            }
            else
            {
                // The handle string itself is written to the log on failure, and an empty value
                // prints as empty rather than "null".
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to store GACS client handle: serviceRecordId={serviceRecordId ?? "null"}, clientHandle={clientHandle ?? "null"}");
            }
        }

        /// <summary>
        /// Stores a GACS client handle with both the original managed object and string representation
        /// </summary>
        /// <param name="serviceRecordId">The ISA service record ID</param>
        /// <param name="originalHandle">The original GACS client handle managed object</param>
        /// <param name="stringRepresentation">The string representation of the client handle</param>
        public static void StoreClientHandleByServiceRecord(string serviceRecordId, IGacsClientHandleCLI originalHandle, string stringRepresentation)
        {
            // All three values are required; a null originalHandle rejects the whole store, so
            // callers without a managed object must use the string-only overload.
            if (!string.IsNullOrEmpty(serviceRecordId) && originalHandle != null && !string.IsNullOrEmpty(stringRepresentation))
            {
                Tracer.GACS.Trace($"Storing GACS client handle with original object for service record: {serviceRecordId}");
                var storedHandle = new StoredGacsHandle(originalHandle, stringRepresentation);
                _gacsClientHandlesByServiceRecord.AddOrUpdate(serviceRecordId, storedHandle, (key, oldValue) => storedHandle);
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully stored GACS client handle with original object for service record: {serviceRecordId}");
            }
            else
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to store GACS client handle with original object: serviceRecordId={serviceRecordId ?? "null"}, originalHandle={(originalHandle != null ? "provided" : "null")}, stringRepresentation={stringRepresentation ?? "null"}");
            }
        }

        /// <summary>
        /// Stores a GACS client handle associated with a URL (string representation)
        /// </summary>
        /// <param name="url">The URL (will be normalized to base URL)</param>
        /// <param name="clientHandle">The GACS client handle to store as string</param>
        public static void StoreClientHandleByUrl(string url, string clientHandle)
        {
            // Validation runs on the raw url, before normalizing, so only null or empty input is
            // refused here.
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(clientHandle))
            {
                // Normalizing before storing must match the normalizing done on lookup and
                // removal, or entries become unreachable.
                var normalizedUrl = NormalizeUrl(url);
                Tracer.GACS.Trace($"Storing GACS client handle for URL: {normalizedUrl}");
                var storedHandle = new StoredGacsHandle(null, clientHandle);
                _gacsClientHandlesByUrl.AddOrUpdate(normalizedUrl, storedHandle, (key, oldValue) => storedHandle);
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully stored GACS client handle for URL: {normalizedUrl}");
            }
            else
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to store GACS client handle by URL: url={url ?? "null"}, clientHandle={clientHandle ?? "null"}");
            }
        }

        /// <summary>
        /// Stores a GACS client handle associated with a URL with both original managed object and string representation
        /// </summary>
        /// <param name="url">The URL (will be normalized to base URL)</param>
        /// <param name="originalHandle">The original GACS client handle managed object</param>
        /// <param name="stringRepresentation">The string representation of the client handle</param>
        public static void StoreClientHandleByUrl(string url, IGacsClientHandleCLI originalHandle, string stringRepresentation)
        {
            // All three values are required, as in the service-record overload.
            if (!string.IsNullOrEmpty(url) && originalHandle != null && !string.IsNullOrEmpty(stringRepresentation))
            {
                var normalizedUrl = NormalizeUrl(url);
                Tracer.GACS.Trace($"Storing GACS client handle with original object for URL: {normalizedUrl}");
                var storedHandle = new StoredGacsHandle(originalHandle, stringRepresentation);
                _gacsClientHandlesByUrl.AddOrUpdate(normalizedUrl, storedHandle, (key, oldValue) => storedHandle);
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully stored GACS client handle with original object for URL: {normalizedUrl}");
            }
            else
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to store GACS client handle with original object by URL: url={url ?? "null"}, originalHandle={(originalHandle != null ? "provided" : "null")}, stringRepresentation={stringRepresentation ?? "null"}");
            }
        }

        /// <summary>
        /// Associates a URL-based GACS client handle with a service record ID
        /// This allows later retrieval by service record even after retrieval by URL
        /// </summary>
        /// <param name="url">The URL that was used to store the handle</param>
        /// <param name="serviceRecordId">The service record ID to associate with</param>
        /// <returns>True if association was successful</returns>
        public static bool AssociateUrlHandleWithServiceRecord(string url, string serviceRecordId)
        {
            // Both keys must be non-empty; otherwise nothing changes and false is returned.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(serviceRecordId))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to associate handle: invalid parameters - url={url ?? "null"}, serviceRecordId={serviceRecordId ?? "null"}");
                return false;
            }

            // The url is normalized the same way as when it was stored, so any URL on the same
            // host finds the entry.
            var normalizedUrl = NormalizeUrl(url);
            Tracer.GACS.Trace($"Attempting to associate handle from URL {normalizedUrl} with service record {serviceRecordId}");

            // Try to get the handle by URL first
            if (_gacsClientHandlesByUrl.TryGetValue(normalizedUrl, out var storedHandle))
            {
                // Associate it with the service record as well
                _gacsClientHandlesByServiceRecord.AddOrUpdate(serviceRecordId, storedHandle, (key, oldValue) => storedHandle);
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully associated GACS handle from URL {normalizedUrl} with service record {serviceRecordId}");
                return true;
            }
            else
            {
                // Missing URL entries are logged as errors here, whereas plain lookups log a miss
                // as info.
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"No GACS handle found for URL {normalizedUrl} to associate with service record {serviceRecordId}");
                return false;
            }
        }

        /// <summary>
        /// Retrieves a GACS client handle by ISA service record ID (returns string representation)
        /// </summary>
        /// <param name="serviceRecordId">The ISA service record ID</param>
        /// <returns>The GACS client handle as string or null if not found</returns>
        public static string GetClientHandleByServiceRecord(string serviceRecordId)
        {
            // Null or empty ids are refused before the dictionary call, which would otherwise
            // throw on a null key.
            if (string.IsNullOrEmpty(serviceRecordId))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to retrieve GACS client handle: serviceRecordId is null or empty");
                return null;
            }

            Tracer.GACS.Trace($"Retrieving GACS client handle for service record: {serviceRecordId}");

            if (_gacsClientHandlesByServiceRecord.TryGetValue(serviceRecordId, out var storedHandle))
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully retrieved GACS client handle for service record: {serviceRecordId}");
                // Returns the string form whether or not a managed object was stored with it.
                return storedHandle.StringRepresentation;
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No GACS client handle found for service record: {serviceRecordId}");
                return null;
            }
        }

        /// <summary>
        /// Retrieves the original GACS client handle managed object by ISA service record ID
        /// </summary>
        /// <param name="serviceRecordId">The ISA service record ID</param>
        /// <returns>The original GACS client handle managed object or null if not found</returns>
        public static IGacsClientHandleCLI GetOriginalClientHandleByServiceRecord(string serviceRecordId)
        {
            if (string.IsNullOrEmpty(serviceRecordId))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to retrieve original GACS client handle: serviceRecordId is null or empty");
                return null;
            }

            Tracer.GACS.Trace($"Retrieving original GACS client handle for service record: {serviceRecordId}");

            // A hit can still return null when the entry came from the string-only store, so null
            // does not mean "not stored".
            if (_gacsClientHandlesByServiceRecord.TryGetValue(serviceRecordId, out var storedHandle))
            {
                // The log line tells "entry missing" apart from "entry present but no managed
                // object".
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully retrieved original GACS client handle for service record: {serviceRecordId}, handle={(storedHandle.OriginalHandle != null ? "found" : "null")}");
                return storedHandle.OriginalHandle;
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No original GACS client handle found for service record: {serviceRecordId}");
                return null;
            }
        }

        /// <summary>
        /// Retrieves a GACS client handle by URL (normalized to base URL, returns string representation)
        /// </summary>
        /// <param name="url">The URL (will be normalized to base URL)</param>
        /// <returns>The GACS client handle as string or null if not found</returns>
        public static string GetClientHandleByUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to retrieve GACS client handle by URL: url is null or empty");
                return null;
            }

            // Only the host part is compared, so paths, ports and scheme do not affect the match.
            var normalizedUrl = NormalizeUrl(url);
            Tracer.GACS.Trace($"Retrieving GACS client handle for URL: {normalizedUrl}");

            if (_gacsClientHandlesByUrl.TryGetValue(normalizedUrl, out var storedHandle))
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully retrieved GACS client handle for URL: {normalizedUrl}");
                return storedHandle.StringRepresentation;
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No GACS client handle found for URL: {normalizedUrl}");
                return null;
            }
        }

        /// <summary>
        /// Retrieves the original GACS client handle managed object by URL (normalized to base URL)
        /// </summary>
        /// <param name="url">The URL (will be normalized to base URL)</param>
        /// <returns>The original GACS client handle managed object or null if not found</returns>
        public static IGacsClientHandleCLI GetOriginalClientHandleByUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to retrieve original GACS client handle by URL: url is null or empty");
                return null;
            }

            var normalizedUrl = NormalizeUrl(url);
            Tracer.GACS.Trace($"Retrieving original GACS client handle for URL: {normalizedUrl}");

            if (_gacsClientHandlesByUrl.TryGetValue(normalizedUrl, out var storedHandle))
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully retrieved original GACS client handle for URL: {normalizedUrl}, handle={(storedHandle.OriginalHandle != null ? "found" : "null")}");
                return storedHandle.OriginalHandle;
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No original GACS client handle found for URL: {normalizedUrl}");
                return null;
            }
        }

        /// <summary>
        /// Removes a GACS client handle for a specific service record
        /// </summary>
        /// <param name="serviceRecordId">The ISA service record ID</param>
        /// <returns>True if the client handle was removed, false if it wasn't found</returns>
        public static bool RemoveClientHandleByServiceRecord(string serviceRecordId)
        {
            if (string.IsNullOrEmpty(serviceRecordId))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to remove GACS client handle: serviceRecordId is null or empty");
                return false;
            }

            Tracer.GACS.Trace($"Removing GACS client handle for service record: {serviceRecordId}");

            // Removes only this key. An entry shared with the URL dictionary through
            // AssociateUrlHandleWithServiceRecord stays reachable by URL.
            var removed = _gacsClientHandlesByServiceRecord.TryRemove(serviceRecordId, out _);
            if (removed)
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully removed GACS client handle for service record: {serviceRecordId}");
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No GACS client handle found to remove for service record: {serviceRecordId}");
            }

            return removed;
        }

        /// <summary>
        /// Removes a GACS client handle for a specific URL
        /// </summary>
        /// <param name="url">The URL (will be normalized to base URL)</param>
        /// <returns>True if the client handle was removed, false if it wasn't found</returns>
        public static bool RemoveClientHandleByUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Tracer.GACS.LogErrorWithAOT( Config.SupportabilityGACS, $"Failed to remove GACS client handle: url is null or empty");
                return false;
            }

            // Removal by any URL on a host removes the single entry for that host.
            var normalizedUrl = NormalizeUrl(url);
            Tracer.GACS.Trace($"Removing GACS client handle for URL: {normalizedUrl}");

            // Leaves any service-record entry that points at the same handle untouched.
            var removed = _gacsClientHandlesByUrl.TryRemove(normalizedUrl, out _);
            if (removed)
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully removed GACS client handle for URL: {normalizedUrl}");
            }
            else
            {
                Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"No GACS client handle found to remove for URL: {normalizedUrl}");
            }

            return removed;
        }

        /// <summary>
        /// Clears all stored GACS client handles from both dictionaries
        /// </summary>
        public static void ClearAll()
        {
            Tracer.GACS.Trace("Clearing all stored GACS client handles");
            // The counts are read before clearing, so they are only a snapshot. Concurrent stores
            // between the reads and Clear can be wiped without being counted.
            var serviceRecordCount = _gacsClientHandlesByServiceRecord.Count;
            var urlCount = _gacsClientHandlesByUrl.Count;

            // The two dictionaries are cleared one after the other, not atomically; a reader can
            // briefly see one emptied and the other not.
            _gacsClientHandlesByServiceRecord.Clear();
            _gacsClientHandlesByUrl.Clear();

            Tracer.GACS.LogInfoWithAOT( Config.SupportabilityGACS, $"Successfully cleared all GACS client handles - ServiceRecord entries: {serviceRecordCount}, URL entries: {urlCount}");
        }

        /// <summary>
        /// Normalizes a URL to its base form (hostname) for consistent dictionary key matching
        /// </summary>
        /// <param name="url">The URL to normalize</param>
        /// <returns>The normalized base URL</returns>
        private static string NormalizeUrl(string url)
        {
            // Null or empty input is passed straight back. Every public caller has already
            // rejected such input.
            if (string.IsNullOrEmpty(url))
                return url;

            try
            {
                var uri = new Uri(url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : $"https://{url}");
                // Uri already lowercases the host; ToLowerInvariant keeps the key case-insensitive
                // in any case.
                return uri.Host.ToLowerInvariant(); // Return just the hostname
            }
            catch
            {
                // If URL parsing fails, return the original URL in lowercase
                return url.ToLowerInvariant();
            }
        }
    }
}
