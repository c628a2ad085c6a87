using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;

using MeldeTo.CLI;
using CtxNetworking.CLI;

using CtxUtils.CLI;

using Dazzle;
using Dazzle.Logger;
using Dazzle.Model;

using Newtonsoft.Json;
using Shared;

using UtilityDotNet;

using StoreInfo = UtilityDotNet.StoreInfo;

namespace AccountConfig
{
    /// <summary>
    /// Every entry point here returns void and reports results only through logging. Handles are
    /// shared through GacsClientHandleStorage, keyed by service record ID and by config URL.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsApiManager
    {
        /// <summary>
        /// Attempts to use the GACS client for AsyncFetchPublicDocument if available.
        /// Uses the client handle string stored in the settings package during discovery.
        /// </summary>
        /// <param name="gacsClientHandleString">The client handle string from the settings package</param>
        /// <param name="serviceRecordId">The unique service record identifier</param>
        /// <param name="gacsStoreInfo">The gacs store information</param>
        /// <param name="transactionId">The unique transaction identifier</param>
        /// <param name="providers">The collection of providers (optional, used to extract user info)</param>
        /// <param name="waitForCompletion">Whether to wait for the callback to complete (default: false)</param>
        public static void TryFetchPublicDocumentWithGacsClient(string gacsClientHandleString, string serviceRecordId, StoreInfo gacsStoreInfo, string transactionId, System.Collections.ObjectModel.ObservableCollection<IProvider> providers = null, bool waitForCompletion = false)
        {
            // Declared outside the try so the finally block can dispose it on every exit,
            // including the early returns below. It stays null when waitForCompletion is false, so
            // Dispose and Set are skipped.
            ManualResetEventSlim completionEvent = null;
            try
            {
                // Create completion event if we need to wait
                if (waitForCompletion)
                {
                    completionEvent = new ManualResetEventSlim(false);
                }

                Tracer.GACS.Trace("Attempting to use GACS AsyncFetchPublicDocument with handle: " + gacsClientHandleString + " for service record: " + serviceRecordId);

                // An empty handle string stops the method before any lookup. The string is not
                // used to find the handle object; it is only passed on to finalize.
                if (string.IsNullOrEmpty(gacsClientHandleString))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument failed: no client handle available for service record: " + serviceRecordId, null);
                    return;
                }

                // Get the original GACS client handle object using service record ID
                var originalClientHandle = GacsClientHandleStorage.GetOriginalClientHandleByServiceRecord(serviceRecordId);

                // If not found by service record, try URL-based lookup (for cases where service record might not be stored yet)
                if (originalClientHandle == null && gacsStoreInfo != null)
                {
                    var configUrl = gacsStoreInfo.configUrl;
                    if (configUrl != null)
                    {
                        Tracer.GACS.Trace("Original handle not found by service record " + serviceRecordId + ", trying URL fallback: " + configUrl);
                        // Fallback for when no handle is stored under this service record yet. A
                        // handle found by config URL is copied under the service record ID, so
                        // later lookups for this record skip the fallback.
                        originalClientHandle = GacsClientHandleStorage.GetOriginalClientHandleByUrl(configUrl);

                        if (originalClientHandle != null)
                        {
                            // Found by URL - this might be the same handle that was stored with a different service record ID
                            // or it might be a global/persistent handle. Let's also store it with this service record ID for future lookups
                            var handleString = GacsClientHandleStorage.GetClientHandleByUrl(configUrl);
                            // The pairing is stored only when a handle string exists for the same
                            // URL, so the storage never holds a handle object without its string.
                            if (handleString != null)
                            {
                                GacsClientHandleStorage.StoreClientHandleByServiceRecord(serviceRecordId, originalClientHandle, handleString);
                                Tracer.GACS.Trace("Associated URL-found handle with service record " + serviceRecordId + " for future lookups");
                            }
                        }
                    }
                }

                // A handle found by either lookup passes this check. A null gacsStoreInfo skips
                // the fallback and leads straight to this error.
                if (originalClientHandle == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument failed: original handle not found for service record: " + serviceRecordId, null);
                    return;
                }

                // The shared client is checked for every call instead of being cached, so a client
                // that is not yet initialized fails this request without affecting later ones.
                if (AccountConfigController.GacsClient == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument failed: GACS client not initialized", null);
                    return;
                }

                // Create GacsStoreCLI object
                var gacsStore = CreateGacsStore(gacsStoreInfo);

                // Prepare parameters
                var extensions = new Dictionary<string, string>(); // Additional parameters
                // The user SID comes from the first provider whose ServiceRecordId matches. A null
                // providers collection, no match, or null user info all give an empty string.
                var userSid = providers?.FirstOrDefault(p => p.ServiceRecordId == serviceRecordId)?.GetUserInfo(false)?.UserSID ?? string.Empty;

                // Create LoginInfo object with the provided parameters
                var loginInfo = new LoginInfo
                {
                    configUrl = gacsStoreInfo.configUrl,
                    authDomain = gacsStoreInfo.authDomain,
                    privateGacsEndPoint = gacsStoreInfo.PrivateGACSEndpoint,
                    userSid = userSid,
                    serviceRecordId = serviceRecordId
                };

                // Create callback that will also call FinalizeConfiguration
                var callback = CreateFetchPublicDocumentCallback(serviceRecordId, gacsClientHandleString, gacsStoreInfo, loginInfo, transactionId, completionEvent);

                // Get logging configuration
                GacsChannelCLI loggingConfig = default;

                // Call GacsClient.AsyncFetchPublicDocument asynchronously using original handle
                if (gacsStore == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument failed: store not initialized", null);
                    return;
                }

                // The request is started only after the callback exists, and the callback captures
                // completionEvent. The event therefore has to be created before this call for the
                // callback to signal it.
                AccountConfigController.GacsClient.AsyncFetchPublicDocument(originalClientHandle, gacsStore, loggingConfig, extensions, callback);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument API called successfully for service record: " + serviceRecordId);

                // Wait for completion if requested
                if (waitForCompletion && completionEvent != null)
                {
                    Tracer.GACS.Trace("Waiting for GACS AsyncFetchPublicDocument callback to complete for service record: " + serviceRecordId);
                    // The wait is bounded at 10 seconds. On timeout the method logs and returns,
                    // and the finally block disposes the event while the callback may still be
                    // pending; the callback tolerates that.
                    if (completionEvent.Wait(TimeSpan.FromSeconds(10)))
                    {
                        Tracer.GACS.Trace("GACS AsyncFetchPublicDocument callback completed for service record: " + serviceRecordId);
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument callback timed out for service record: " + serviceRecordId, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and never rethrown, so callers cannot tell failure from
                // success. Only the log records which one happened.
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchPublicDocument failed with exception for service record: " + serviceRecordId, ex);
            }
            finally
            {
                completionEvent?.Dispose();
            }
        }

        /// <summary>
        /// Attempts to use the GACS client for AsyncFinalizeConfigurationAndGetHandle.
        /// Uses the client handle string stored in the settings package during discovery.
        /// </summary>
        /// <param name="serviceRecordId">The unique service record identifier</param>
        /// <param name="storeInfo">The store information for creating the GacsStoreCLI object</param>
        /// <param name="userInfo">The user information for creating the IGacsUserCLI object</param>
        /// <param name="transactionId">The unique transaction identifier</param>
        /// <param name="waitForCompletion">Whether to wait for the callback to complete (default: false)</param>
        public static void TryFinalizeConfigurationWithGacsClient(string gacsClientHandleString, string serviceRecordId, StoreInfo storeInfo, LoginInfo userInfo, string transactionId, bool waitForCompletion = false)
        {
            try
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Attempting to use GACS AsyncFinalizeConfigurationAndGetHandle with handle: {gacsClientHandleString} for service record: {serviceRecordId}");

                if (string.IsNullOrEmpty(gacsClientHandleString))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: no client handle available for service record: {serviceRecordId}", null);
                    return;
                }

                // Get the original GACS client handle object using service record ID
                var originalClientHandle = GacsClientHandleStorage.GetOriginalClientHandleByServiceRecord(serviceRecordId);
                // Same service-record-then-URL lookup as in the fetch path. It also caches the
                // URL-found handle under this service record ID.
                if (originalClientHandle == null && storeInfo != null)
                {
                    // Fallback: try URL-based lookup
                    var configUrl = storeInfo.configUrl;
                    if (configUrl != null)
                    {
                        originalClientHandle = GacsClientHandleStorage.GetOriginalClientHandleByUrl(configUrl);
                        if (originalClientHandle != null)
                        {
                            // Store it with service record ID for future lookups
                            var handleString = GacsClientHandleStorage.GetClientHandleByUrl(configUrl);
                            if (handleString != null)
                            {
                                GacsClientHandleStorage.StoreClientHandleByServiceRecord(serviceRecordId, originalClientHandle, handleString);
                            }
                        }
                    }
                }
                if (originalClientHandle == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: original handle not found for service record: {serviceRecordId}", null);
                    return;
                }

                if (AccountConfigController.GacsClient == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: GACS client not initialized", null);
                    return;
                }

                // Create GacsStoreCLI object
                var gacsStore = CreateGacsStore(storeInfo);
                if (gacsStore == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: store not initialized", null);
                    return;
                }

                // Create IGacsUserCLI object
                IGacsUserCLI gacsUser = null;
                if (userInfo != null)
                {
                    // A failure in user creation is caught and logged here, so the outer catch
                    // does not report it. gacsUser stays null and the method returns at the next
                    // check.
                    try
                    {
                        // Use GacsUserFactoryCLI to create the IGacsUserCLI object
                        gacsUser = GacsUserFactoryCLI.CreateUser(!string.IsNullOrWhiteSpace(userInfo.userSid) ? userInfo.userSid : "dummy-user");
                        if (gacsUser != null)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Successfully created IGacsUserCLI object for finalize configuration");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Failed to create IGacsUserCLI object: {ex.Message}", ex);
                    }
                }

                // Finalize requires a user; it is never called with a null user.
                if (gacsUser == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: user not initialized", null);
                    return;
                }

                // Create callback
                var callback = CreateFinalizeConfigurationCallback(serviceRecordId);

                // Call GacsClient.AsyncFinalizeConfigurationAndGetHandle asynchronously using original handle
                AccountConfigController.GacsClient.AsyncFinalizeConfigurationAndGetHandle(originalClientHandle, gacsStore, gacsUser, callback);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle API called successfully for service record: {serviceRecordId}");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed with exception for service record: {serviceRecordId}", ex);
            }
        }

        /// <summary>
        /// Creates a callback for the AsyncFetchPublicDocument operation
        /// </summary>
        /// <param name="serviceRecordId">The service record identifier</param>
        /// <param name="gacsClientHandleString">The client handle string to store for future operations</param>
        /// <param name="gacsStoreInfo">The gacs store information</param>
        /// <param name="loginInfo">The login information for finalize configuration</param>
        /// <param name="transactionId">The unique transaction identifier</param>
        /// <param name="completionEvent">Optional completion event to signal when callback processing is done</param>
        private static GacsFetchPublicDocumentCallbackCLI CreateFetchPublicDocumentCallback(string serviceRecordId, string gacsClientHandleString, StoreInfo gacsStoreInfo, LoginInfo loginInfo, string transactionId, ManualResetEventSlim completionEvent = null)
        {
            // The callback may run on another thread after the caller has returned. It always
            // signals completionEvent in its finally block, so a waiting caller is released on
            // every path, including a null result, an error result or an exception.
            return new GacsFetchPublicDocumentCallbackCLI(result =>
            {
                try
                {
                    // A null result is logged and returns early; the finally block still signals
                    // the event.
                    if (result == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument callback received null result for service record: {serviceRecordId}", null);
                        return;
                    }

                    // Success needs both the flag and a document. Success with no document falls
                    // to the error branch or the unexpected-state branch, and finalize is not
                    // started.
                    if (result.IsSuccess && result.Document != null)
                    {
                        var document = result.Document;

                        // Log detailed information about the retrieved public document
                        var settingsPayload = document.SettingsPayloadString ?? "null";
                        var settingType = document.SettingType ?? "unknown";
                        var requiresAuth = document.RequiresClientAuthentication;
                        var customerId = document.ObrotroCloudCustomerId ?? "null";

                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFetchPublicDocument success - ServiceRecord: {serviceRecordId}, " +
                            $"SettingType: {settingType}, RequiresAuth: {requiresAuth}, " +
                            $"CustomerId: {customerId}, Gacs settings: {settingsPayload}");

                        // Call FinalizeConfiguration after successful fetch
                        TryFinalizeConfigurationWithGacsClient(gacsClientHandleString, serviceRecordId, gacsStoreInfo, loginInfo, transactionId, false);
                    }
                    else if (result.Error != null)
                    {
                        var error = result.Error;
                        var errorMessage = error.Description ?? "Unknown error";
                        var errorCode = error.Code;

                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFetchPublicDocument failed - ServiceRecord: {serviceRecordId}, ErrorCode: {errorCode}, Message: {errorMessage}", null);
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFetchPublicDocument unexpected result state for service record: {serviceRecordId}", null);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Exception in GACS AsyncFetchPublicDocument callback for service record: {serviceRecordId}", ex);
                }
                finally
                {
                    // By the time the callback finishes, the caller may have timed out and
                    // disposed the event in its own finally block. Set on a disposed
                    // ManualResetEventSlim throws ObjectDisposedException, which is swallowed here
                    // so a late callback does not fail.
                    try
                    {
                        completionEvent?.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The waiting caller already gave up and released the event
                    }
                }
            });
        }

        /// <summary>
        /// Creates a callback for the AsyncFinalizeConfigurationAndGetHandle operation
        /// </summary>
        /// <param name="serviceRecordId">The service record identifier</param>
        private static GacsConfigurationCallbackCLI CreateFinalizeConfigurationCallback(string serviceRecordId)
        {
            // The finalize callback has no completion event, so no caller ever waits on it. All
            // outcomes are reported only through the log.
            return new GacsConfigurationCallbackCLI(result =>
            {
                try
                {
                    if (result == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle callback received null result for service record: {serviceRecordId}", null);
                        return;
                    }

                    // On success the finalized handle is stored under the service record ID. It
                    // replaces any earlier entry for that record, so later fetch and finalize
                    // calls pick up this handle first.
                    if (result.IsSuccess && result.Handle != null)
                    {
                        var handle = result.Handle;
                        // The string form stored with the handle comes from ToString on the
                        // returned handle object.
                        var handleString = handle.ToString();

                        // Store the gacsclienthandle for future use
                        GacsClientHandleStorage.StoreClientHandleByServiceRecord(serviceRecordId, handle, handleString);

                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFinalizeConfigurationAndGetHandle success - ServiceRecord: {serviceRecordId}, Handle: {handleString}");
                    }
                    else if (result.Error != null)
                    {
                        var error = result.Error;
                        var errorMessage = error.Description ?? "Unknown error";
                        var errorCode = error.Code;

                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFinalizeConfigurationAndGetHandle failed - ServiceRecord: {serviceRecordId}, ErrorCode: {errorCode}, Message: {errorMessage}", null);
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFinalizeConfigurationAndGetHandle unexpected result state for service record: {serviceRecordId}", null);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Exception in GACS AsyncFinalizeConfigurationAndGetHandle callback for service record: {serviceRecordId}", ex);
                }
            });
        }

        /// <summary>
        /// Creates a GacsStoreCLI object from StoreInfo
        /// </summary>
        /// <param name="storeInfo">The store information</param>
        /// <returns>A GacsStoreCLI object or null if creation fails</returns>

        private static IGacsStoreCLI CreateGacsStore(StoreInfo storeInfo)
        {
            // Returns null, rather than throwing, for a null storeInfo, a missing configUrl, a
            // factory that returns null, or any exception. Callers check for null and stop.
            IGacsStoreCLI gacsStore = null;
            if (storeInfo != null)
            {
                if (storeInfo.configUrl != null)
                {
                    try
                    {
                        // Create UrlComponentsCLI from config URL
                        var configUrl = storeInfo.configUrl;
                        var urlComponents = new UrlComponentsCLI(configUrl);

                        // Determine store type and auth domain
                        var storeType = storeInfo.cloudAccount.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)
                            ? GacsStoreTypeCLI.Cloud
                            : GacsStoreTypeCLI.OnPrem;
                        // A missing auth domain is passed to the factory as an empty string rather
                        // than null.
                        var authDomain = storeInfo.authDomain ?? string.Empty;

                        // Create the store using GacsStoreFactoryCLI from the store URL components and auth domain
                        // Third parameter is the authenticate URL components (null in this case)
						gacsStore = GacsStoreFactoryCLI.CreateStore(storeType, urlComponents, null, authDomain);

                        if (gacsStore != null)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Successfully created IGacsStoreCLI object for store: {configUrl}, authDomain: {authDomain}");
                        }
                        else
                        {
                            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GacsStoreFactoryCLI.CreateStore returned null for store: {configUrl}", null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Failed to create IGacsStoreCLI object: {ex.Message}", ex);
                        gacsStore = null;
                    }
                }
                else
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS failed: missing configUrl in store information", null);
                }
            }
            else
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS failed: storeInfo is null", null);
            }

            return gacsStore;
        }
    }

}
