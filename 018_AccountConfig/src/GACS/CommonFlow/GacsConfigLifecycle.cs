/*
 * Manages the lifecycle of GACS store configurations through one shared client service. It fetches
 * a discovery document and turns it into a bridge payload, fetches a store's public document and
 * finalizes it into a handle, enrolls or refreshes a store's configuration and observes it, and
 * removes configurations on store deletion, backend flips and reset. Handles and per-store
 * bookkeeping live in GacsHandleRegistry: the in-flight enroll and refresh slots, the deletion
 * tombstones and the observed handle strings are all changed under its HandleMapLock. The enroll,
 * refresh and finalize callbacks compare the backend generation captured at dispatch with the
 * current one, and the enroll and refresh callbacks also consume tombstones, so a result from a
 * flipped backend or a deleted store is not recorded. Transient IPC error codes are retried a
 * bounded number of times: blocking loops sleep between tries, while callback chains re-issue the
 * call from inside the failing callback.
 */
using System;
using System.Collections.Generic;
using MeldeTo.CLI;
using CtxNetworking.CLI;
using CtxUtils.CLI;
using Dazzle;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.DeliveryServicesClient;
using Dazzle.Logger;
using Dazzle.Model;
using LibGacsClientService.Net;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using UtilityDotNet;


namespace AccountConfig.GACS.CommonFlow
{
    /// <summary>
    /// The attribute makes the platform-compatibility analyzer flag calls into any member of this
    /// class from code that is not marked as Windows-only.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class GacsConfigLifecycle
    {
        /// <summary>
        /// Holds the provider most recently passed to TryFetchPublicDocumentWithGacsClient or
        /// GetGacsHandleString. TryFinalizeConfigurationWithGacsClient,
        /// CreateFinalizeConfigurationCallback and CreateGacsStore fall back to it when they get a
        /// null provider. Because it is static, each such call replaces the previous value, so the
        /// fallback refers to whichever store was touched last, not necessarily the one being
        /// finalized.
        /// </summary>
        private static IProvider currentProvider;
        /// <summary>The process-wide shared GACS client service.</summary>
        private static IGacsClientService _gacsClientService;
        /// <summary>
        /// Test seam: when set, the GACS service dispatched by this lifecycle is this instance instead of the
        /// shared one. Bind it with <see cref="SetGacsClientServiceForTest"/>; always reset to null after use.
        /// </summary>
        private static IGacsClientService _gacsClientServiceOverride;

        /// <summary>
        /// The blocking loops make at most three calls with 200 ms sleeps between them, which adds
        /// at most 400 ms of sleeping to one operation on top of the calls themselves.
        /// </summary>
        private const int GacsMaxRetryAttempts = 3;
        private const int GacsRetryDelayMs = 200;
        /// <summary>
        /// These codes are compared with ICtxErrorCLI.Code, and which ones are retried depends on
        /// the method. The observer, status and removal loops retry only 17. The public-document
        /// fetch, the post-login add and the reset paths also retry 4. Enrollment also retries 14.
        /// </summary>
        private const int GacsIpcTimeoutErrorCode = 17;
        private const int GacsIpcDeadlineErrorCode = 4;
        private const int GacsIpcUnavailableErrorCode = 14;

        /// <summary>The GACS client in use: the test override when set, otherwise the shared instance (lazy-initialized).</summary>
        private static IGacsClientService gacsClientService =>
            _gacsClientServiceOverride ?? _gacsClientService ?? (_gacsClientService = GacsClientService.SharedService());

        /// <summary>Test-only: binds the GACS client service. Pass null to clear it.</summary>
        internal static void SetGacsClientServiceForTest(IGacsClientService svc)
        {
            // Only the override field changes. The lazily created shared instance stays cached and
            // is used again once the override is cleared with null.
            _gacsClientServiceOverride = svc;
        }

        /// <summary>
        /// Test-only: overrides the configuration built for a post-login refresh (<see cref="RefreshConfigurationAfterLogin"/>)
        /// so the test controls the add outcome without driving the SDK. Pass null to clear it.
        /// </summary>
        private static Func<string, IGacsConfigurationCLI> _configurationBuilderOverride;
        /// <summary>
        /// Only RefreshConfigurationAfterLogin reads this builder. When it is set, it gets the
        /// provider's config URL and replaces BuildStoreConfiguration, so buildError stays null,
        /// and a null return still takes the enroll fallback.
        /// </summary>
        internal static void SetConfigurationBuilderForTest(Func<string, IGacsConfigurationCLI> builder)
        {
            _configurationBuilderOverride = builder;
        }

        /// <summary>
        /// Because the field is readonly, the instance given to AddConfigurationObserver for every
        /// handle is the same instance that RemoveConfigurationAndObserver later hands to
        /// RemoveConfigurationObserver.
        /// </summary>
        private static readonly GacsConfigurationObserver gacsConfigObserver = new GacsConfigurationObserver();
        /// <summary>
        /// Supplies stored StoreInfo records: BuildStoreConfiguration looks one up by service
        /// record id, and the reset hook enumerates all of them.
        /// </summary>
        private static readonly CWAHelper cwaHelper = new CWAHelper();

        /// <summary>
        /// Returns at once and does the work on a thread-pool task. The caller learns the outcome
        /// only through onGetAppConfigDiscoveryDocumentComplete and, when a dictionary is supplied,
        /// through its GETAPPCONFIGDISCOVERYDOCUMENT task source. The null-conditional operators
        /// guard only against a null dictionary or a null entry; a dictionary that lacks that key
        /// makes the indexer throw.
        /// </summary>
        public static void GetAppConfigDiscoveryDocument(string reqId, string address, IAccountConfigBridge accConfigBridge, IDictionary<AccountConfigController.TaskCompletionSourceKeys, System.Threading.Tasks.TaskCompletionSource<string>> taskCompletionSources)
        {
            // The task is discarded, so nothing observes an exception that leaves the lambda. The
            // try/catch inside is what turns failures into a bridge payload.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The getter calls SharedService again on every access while the field is
                    // null, so a null here means creation failed this time. This path completes
                    // the task source with a result rather than an exception, so an awaiting
                    // caller sees a normal completion and must read the JSON payload to learn that
                    // the call failed.
                    if (gacsClientService == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GACS AsyncFetchDiscoveryDocument failed: GACS client service not initialized");
                        var accountConfigurationData = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(46, "GACS client service could not be initialized", "");
                        accConfigBridge.onGetAppConfigDiscoveryDocumentComplete(reqId, JsonConvert.SerializeObject(accountConfigurationData));
                        taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETAPPCONFIGDISCOVERYDOCUMENT]?.TrySetResult("GetAppConfigDiscoveryDocument");
                        return;
                    }

                    // The callback is built before the fetch is issued, so it already exists when
                    // the service reports back.
                    var callback = CreateGacsDiscoveryDocumentCallback(reqId, address, accConfigBridge, taskCompletionSources);
                    // Errors inside this call are logged and rethrown, so the task source
                    // completes only through the callback or the catch here.
                    CallAsyncFetchDiscoveryDocument(address, callback);

                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GetAppConfigDiscoveryDocument: GACS AsyncFetchDiscoveryDocument call initiated for reqId {reqId} and address: {address}");
                }
                catch (Exception ex)
                {
                    // Reached when building the callback or issuing the fetch throws. The bridge
                    // still gets a failure payload with the same code as the null-service path,
                    // and the task source is faulted with the exception.
                    Tracer.AccountConfig.Error($"Exception while getting app config discovery document for reqId {reqId}: {ex}");
                    var accountConfigurationData = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(46, "Failed to get app config discovery document", "");
                    accConfigBridge.onGetAppConfigDiscoveryDocumentComplete(reqId, JsonConvert.SerializeObject(accountConfigurationData));
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETAPPCONFIGDISCOVERYDOCUMENT]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Wraps the mapping of the fetch result in an SDK callback object. A result counts as
        /// success only when IsSuccess is set and both Document and ClientHandle are present;
        /// anything else becomes a failure payload built from Error.Description. In both cases the
        /// task source gets a result. If the mapping itself throws, the catch sends a failure
        /// payload and faults the task source instead.
        /// </summary>
        public static GacsFetchDiscoveryDocumentCallbackCLI CreateGacsDiscoveryDocumentCallback(string reqId, string address, IAccountConfigBridge accConfigBridge, IDictionary<AccountConfigController.TaskCompletionSourceKeys, System.Threading.Tasks.TaskCompletionSource<string>> taskCompletionSources)
        {
            return new GacsFetchDiscoveryDocumentCallbackCLI((result) =>
            {
                try
                {
                    AccountConfigCallbackResponse accountConfigurationData;
                    if (result.IsSuccess && result.Document != null && result.ClientHandle != null)
                    {
                        // The handle object is stored under its handle string in the shared
                        // registry. This happens inside HandleMapLock because other threads read
                        // and write the same dictionary. A later call that only has the string can
                        // then look up the object. An existing entry with the same string is
                        // overwritten.
                        lock (GacsHandleRegistry.HandleMapLock)
                        {
                            GacsHandleRegistry.GacsHandleStringToGacsHandleObjDict[result.ClientHandle.HandleString] = result.ClientHandle;
                        }
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GetAppConfigDiscoveryDocument: GACS discovery document fetched for address ({address}): {result.ClientHandle.HandleString}");
                        // The lists start empty, so the payload always serializes arrays even when
                        // the document has no URLs, and preferredUrl stays null unless the
                        // document has one. storeAdditionAllowType falls back to "multiple" when
                        // the document leaves it null.
                        var discoveryDoc = new GetAppConfigDiscoveryDocumentCallbackPayload
                        {
                            status = true,
                            gacsClientHandle = result.ClientHandle == null ? null : new GacsClientHandle { id = result.ClientHandle.HandleString, type = "gacs" },
                            storeUrls = new List<ServiceUrl>(),
                            allowedWebStores = new List<AllowedWebStoreUrl>(),
                            preferredUrl = null,
                            storeAdditionAllowType = result.Document.StoreAdditionAllowType ?? "multiple", // use the value retrieved from the GACS discovery document (if available)
                            isGACSConfiguredForWorkspace = true
                        };
                        // Each service URL is copied in document order with isSelected set to
                        // false. A null Url gives a null url string; the entry is still added.
                        if (result.Document.ServiceURLs != null)
                        {
                            foreach (var item in result.Document.ServiceURLs)
                            {
                                discoveryDoc.storeUrls.Add(new ServiceUrl
                                {
                                    url = item.Url?.ToString(),
                                    type = item.Match,
                                    isSelected = false,
                                    settingsAvailability = item.SettingsAvailability,
                                    gacsStoreAllowType = item.StoreAdditionAllowType
                                });
                            }
                        }
                        // Allowed web stores carry only their url and match type into the payload.
                        if (result.Document.AllowedWebStoreURLs != null)
                        {
                            foreach (var item in result.Document.AllowedWebStoreURLs)
                            {
                                discoveryDoc.allowedWebStores.Add(new AllowedWebStoreUrl
                                {
                                    url = item.Url?.ToString(),
                                    type = item.Match
                                });
                            }
                        }
                        // preferredUrl is filled only when the document has a PreferredServiceUrl.
                        // That entry's Url can still be null, which gives a null url inside a
                        // non-null object.
                        if (result.Document.PreferredServiceUrl != null)
                        {
                            discoveryDoc.preferredUrl = new PreferredURL
                            {
                                url = result.Document.PreferredServiceUrl.Url?.ToString(),
                                type = result.Document.PreferredServiceUrl.Match
                            };
                        }
                        accountConfigurationData = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(discoveryDoc);
                    }
                    else
                    {
                        // A failed result without an Error object still produces a failure
                        // payload, with a generic message.
                        var errorMessage = result.Error != null ? result.Error.Description : "Unknown error occurred";
                        accountConfigurationData = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(46, $"Failed to fetch discovery document: {errorMessage}", "");
                    }
                    accConfigBridge.onGetAppConfigDiscoveryDocumentComplete(reqId, JsonConvert.SerializeObject(accountConfigurationData));
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETAPPCONFIGDISCOVERYDOCUMENT]?.TrySetResult("GetAppConfigDiscoveryDocument");
                }
                catch (Exception cbEx)
                {
                    // Any exception while mapping the result or calling the bridge lands here. The
                    // bridge gets a failure payload carrying the exception message, and the task
                    // source is faulted.
                    Tracer.AccountConfig.Error($"Error processing GACS discovery document callback: {cbEx}");
                    var accountConfigurationData = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(46, $"Error processing discovery document: {cbEx.Message}", "");
                    accConfigBridge.onGetAppConfigDiscoveryDocumentComplete(reqId, JsonConvert.SerializeObject(accountConfigurationData));
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETAPPCONFIGDISCOVERYDOCUMENT]?.TrySetException(cbEx);
                }
            });
        }

        /// <summary>
        /// Issues the discovery-document fetch with the GACS environment and an install-metadata
        /// header, and returns before the callback runs. If building the header or making the call
        /// throws, the error is logged and rethrown to the caller.
        /// </summary>
        public static void CallAsyncFetchDiscoveryDocument(string address, GacsFetchDiscoveryDocumentCallbackCLI callback)
        {
            try
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Preparing to call GACS AsyncFetchDiscoveryDocument for address: {address}");

                if (gacsClientService == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchDiscoveryDocument failed: GACS client service not initialized");
                    // Returns without throwing and without invoking the callback.
                    // GetAppConfigDiscoveryDocument checks the service before it gets here.
                    return;
                }

                var httpHeaders = new Dictionary<string, string>
                {
                    // if we need to pass any headers use them here
                    { "Obrotro-Client-InstallMetadata", GacsRegistryUtility.GetInstallMetadataHeaderValue() }
                };

                gacsClientService.AsyncFetchDiscoveryDocument(
                    address,
                    GACSHybridUtility.GetGacsEnvironment(),
                    httpHeaders,
                    callback);

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchDiscoveryDocument called successfully for address: {address}");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Failed to call GACS AsyncFetchDiscoveryDocument for address: {address}", ex);
                // The exception is rethrown so that GetAppConfigDiscoveryDocument's catch reports
                // the failure to the bridge and faults the task source.
                throw;
            }
        }

        /// <summary>
        /// Fetches one store's public document; on success the callback chains into
        /// TryFinalizeConfigurationWithGacsClient. Failures are logged, not thrown, except that a
        /// null provider throws before the try block is reached. With waitForCompletion the calling
        /// thread blocks for up to 10 seconds waiting for the final callback. The early returns
        /// below skip that wait entirely.
        /// </summary>
        public static void TryFetchPublicDocumentWithGacsClient(string gacsClientHandleString, StoreInfo gacsStoreInfo, IProvider provider, bool waitForCompletion = false)
        {
            // Keep the current provider in sync with the caller's provider.
            currentProvider = provider;

            // Ensure provider handle is resolved by ServiceRecordId mapping
            if (currentProvider.GacsClientHandle == null)
            {
                // When the provider has no handle object yet, it is resolved from the registry by
                // service record id. The fetch below uses this object; gacsClientHandleString is
                // only checked for blankness and logged.
                currentProvider.GacsClientHandle = GacsHandleRegistry.GetGacsHandle(currentProvider);
            }

            // A null service returns before any event is created, so waitForCompletion has no
            // effect in that case.
            if (gacsClientService == null)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument failed: GACS client service not initialized");
                return;
            }

            // Create ManualResetEventSlim if we need to wait for completion
            ManualResetEventSlim completionEvent = null;
            try
            {
                // The event is created first so that the callback built below can capture it. Only
                // the final result's callback sets it; retried attempts do not.
                if (waitForCompletion)
                {
                    completionEvent = new ManualResetEventSlim(false);
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Attempting to use GACS AsyncFetchPublicDocument with handle: {gacsClientHandleString} for service record: {gacsStoreInfo.serviceRecordId}");

                // A blank handle string returns here even though the fetch itself uses the
                // provider's handle object, so callers must pass a non-empty string.
                if (string.IsNullOrWhiteSpace(gacsClientHandleString))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument failed: no client handle available for service record: {gacsStoreInfo.serviceRecordId}");
                    return;
                }

                // A null store is not checked until after the callback has been built, at the
                // store-null return below.
                var store = CreateGacsStore(gacsStoreInfo, provider);
                var httpHeaders = new Dictionary<string, string>
                {
                    // if we need to pass any headers use them here
                    { "Obrotro-Client-InstallMetadata", GacsRegistryUtility.GetInstallMetadataHeaderValue() }
                };

                // Get user info
                var preferedProvider = currentProvider;
                // GetUserInfo(false) supplies the SID; a null user info leaves it empty. userInfo
                // is passed through the callback to finalization, which only checks that it is
                // non-null.
                var SID = preferedProvider.GetUserInfo(false)?.UserSID ?? string.Empty;
                Shared.LoginInfo userInfo = new Shared.LoginInfo
                {
                    configUrl = gacsStoreInfo.configUrl,
                    authDomain = gacsStoreInfo.authDomain,
                    privateGacsEndPoint = gacsStoreInfo.PrivateGACSEndpoint,
                    userSid = SID,
                    serviceRecordId = gacsStoreInfo.serviceRecordId,
                };

                // Fetch public documents for the resolved store using this provider.
                var callback = CreateFetchPublicDocumentCallback(gacsStoreInfo.serviceRecordId, gacsClientHandleString, gacsStoreInfo, userInfo, provider, completionEvent);

                // Returning here, or at the handle check below, leaves completionEvent unset and
                // skips the wait.
                if (store == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument failed: store not initialized");
                    return;
                }
                var channel = GACSHybridUtility.GetGacsChannel();
                // The provider's handle object is read again after the earlier registry lookup. If
                // that lookup found nothing, the fetch is skipped here even though a handle string
                // was supplied.
                var clientHandle = currentProvider.GacsClientHandle;
                if (clientHandle == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument skipped: handle object not resolved for service record: {gacsStoreInfo.serviceRecordId}");
                    return;
                }

                // A fetch can transiently time out on the GACS IPC (code 17) or exceed its deadline (4);
                // re-issue it a limited number of times before handing the failure to the callback.
                var fetchAttempt = 0;
                // The variable is declared before it is assigned so the lambda can capture it and
                // re-issue the fetch with the same wrapper. Only the final outcome is forwarded to
                // callback.
                GacsFetchPublicDocumentCallbackCLI fetchWithRetry = null;
                fetchWithRetry = new GacsFetchPublicDocumentCallbackCLI((result) =>
                {
                    // Retries on code 17 or 4 while fetchAttempt is below 3. fetchAttempt is
                    // already 1 when the first fetch goes out, so a failure moves it to 2 and then
                    // 3, and the third failure sees 3 < 3 as false and forwards the error: at most
                    // three fetches in total. A success or a null result is forwarded at once.
                    if (result != null && !result.IsSuccess && result.Error != null
                        && (result.Error.Code == GacsIpcTimeoutErrorCode || result.Error.Code == 4)
                        && fetchAttempt < GacsMaxRetryAttempts)
                    {
                        fetchAttempt++;
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"GACS AsyncFetchPublicDocument timed out for service record: {gacsStoreInfo.serviceRecordId} (code {result.Error.Code}); retry {fetchAttempt}/{GacsMaxRetryAttempts}.");
                        // The retry is re-issued directly from the SDK callback with no delay,
                        // reusing the same store, channel and headers.
                        gacsClientService.AsyncFetchPublicDocument(clientHandle, store, channel, httpHeaders, fetchWithRetry);
                        return;
                    }
                    callback(result);
                });

                // Counting the first fetch as attempt 1 makes the retry log read 2/3 and 3/3 for
                // the two re-issues.
                fetchAttempt++;
                gacsClientService.AsyncFetchPublicDocument(clientHandle, store, channel, httpHeaders, fetchWithRetry);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument API called successfully for service record: {gacsStoreInfo.serviceRecordId}");

                // Wait for callback to complete if requested
                if (waitForCompletion && completionEvent != null)
                {
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument waiting for callback to complete for service record: {gacsStoreInfo.serviceRecordId}");
                    // A timeout only logs. The fetch and its callback keep running, so
                    // finalization can still start after this method has returned.
                    bool callbackCompleted = completionEvent.Wait(TimeSpan.FromSeconds(10));
                    if (callbackCompleted)
                    {
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument callback completed for service record: {gacsStoreInfo.serviceRecordId}");
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument callback timed out for service record: {gacsStoreInfo.serviceRecordId}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from creating the store, reading the header or issuing the fetch are
                // logged only. The caller is not told, and no wait happens because the exception
                // skips it.
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument failed with exception for service record: {gacsStoreInfo.serviceRecordId}", ex);
            }
        }

        /// <summary>
        /// Handles the final public-document result. A success with a document logs the document's
        /// fields and starts finalization for the same store; an error or an unexpected state is
        /// only logged. The finally block sets the optional completion event on every path,
        /// including a null result or an exception, which is what releases a waiting
        /// TryFetchPublicDocumentWithGacsClient.
        /// </summary>
        private static GacsFetchPublicDocumentCallbackCLI CreateFetchPublicDocumentCallback(string serviceRecordId, string gacsClientHandleString, StoreInfo gacsStoreInfo, Shared.LoginInfo userInfo, IProvider provider, ManualResetEventSlim completionEvent = null)
        {
            return new GacsFetchPublicDocumentCallbackCLI((result) =>
            {
                try
                {
                    if (result == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument callback received null result for service record: {serviceRecordId}");
                        return;
                    }

                    if (result.IsSuccess && result.Document != null)
                    {
                        var document = result.Document;
                        // Null fields are replaced by placeholder text only for the log line; none
                        // of these values is stored or passed on.
                        string gacsSettingsToSave = document.SettingsPayloadString ?? "null";
                        string documentSettingType = document.SettingType ?? "unknown";
                        bool requiresAuth = document.RequiresClientAuthentication;
                        string obrotroCloudCustomerId = document.ObrotroCloudCustomerId ?? "null";

                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument success - ServiceRecord: {serviceRecordId}, " +
                                          $"SettingType: {documentSettingType}, RequiresAuth: {requiresAuth}, " +
                                          $"CustomerId: {obrotroCloudCustomerId}, Gacs settings: {gacsSettingsToSave}");

                        // Finalization runs on the callback thread and only issues an async call,
                        // so the completion event is set before the finalized handle is known.
                        TryFinalizeConfigurationWithGacsClient(serviceRecordId, gacsStoreInfo, userInfo, provider);
                    }
                    else if (result.Error != null)
                    {
                        var error = result.Error;
                        string errorMessage = error.Description ?? "Unknown error";
                        int errorCode = error.Code;

                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument failed - ServiceRecord: {serviceRecordId}, ErrorCode: {errorCode}, Message: {errorMessage}");
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFetchPublicDocument unexpected result state for service record: {serviceRecordId}");
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Exception in GACS AsyncFetchPublicDocument callback for service record: {serviceRecordId}", ex);
                }
                finally
                {
                    // Signal completion event if one was provided
                    completionEvent?.Set();
                }
            });
        }

        /// <summary>
        /// Turns the provider's provisional handle into a finalized one through
        /// AsyncFinalizeConfigurationAndGetHandle. The checks run in this order: a provider (the
        /// argument, otherwise currentProvider) that has a handle, a service, a store and a user.
        /// The first missing piece logs and returns without calling the service. Every exception is
        /// logged and swallowed.
        /// </summary>
        public static void TryFinalizeConfigurationWithGacsClient(string serviceRecordId, StoreInfo storeInfo, Shared.LoginInfo userInfo, IProvider provider)
        {
            try
            {
                if (provider == null)
                {
                    provider = currentProvider;
                }
                var originalHandle = provider?.GacsClientHandle;
                if (originalHandle == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: original handle not found for service record: {serviceRecordId}");
                    return;
                }

                if (gacsClientService == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: GACS client service not initialized");
                    return;
                }

                // Create store if needed
                var store = CreateGacsStore(storeInfo, provider);
                if (store == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: store not initialized");
                    return;
                }
                // Create user if needed
                IGacsUserCLI user = null;
                // A user is created only when userInfo is non-null. Its fields are not read, and
                // the user is built from the fixed disambiguation id. A null userInfo therefore
                // ends at the user-null return below.
                if (userInfo != null)
                {
                    try
                    {
                        user = GacsUserFactoryCLI.CreateUser(GacsClientService.GetFixedUserDisambiguationId());
                        if (user != null)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Successfully created IGacsUserCLI object for finalize configuration");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Failed to create IGacsUserCLI object: {ex.Message}", ex);
                    }
                }

                if (user == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed: user not initialized");
                    return;
                }

                // Create callback for finalize configuration
                var callback = CreateFinalizeConfigurationCallback(serviceRecordId, storeInfo?.configUrl, originalHandle?.HandleString, provider);

                gacsClientService.AsyncFinalizeConfigurationAndGetHandle(
                    originalHandle,
                    store,
                    user,
                    callback
                );

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle API called successfully for service record: {serviceRecordId}");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed with exception for service record: {serviceRecordId}", ex);
            }
        }

        /// <summary>
        /// The provider is resolved once, when the callback is built, so a later change of
        /// currentProvider does not redirect the finalized handle to another store.
        /// </summary>
        private static GacsConfigurationCallbackCLI CreateFinalizeConfigurationCallback(string serviceRecordId, string configUrl, string previousHandleString, IProvider provider)
        {
            var capturedProvider = provider ?? currentProvider;
            return new GacsConfigurationCallbackCLI((result) =>
            {
                try
                {
                    if (result == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle callback received null result for service record: {serviceRecordId}");
                        return;
                    }

                    if (result.IsSuccess && result.Handle != null)
                    {
                        // GetAddChainGeneration gives the backend generation recorded for this
                        // store's add chain, and a negative value skips the check. Example: a
                        // chain recorded at generation 2, with BackendGeneration now 3, drops the
                        // handle without touching the provider or the registry.
                        var generation = GacsHandleRegistry.GetAddChainGeneration(serviceRecordId);
                        if (generation >= 0 && generation != GacsClientService.BackendGeneration)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                $"AsyncFinalize: backend flipped during add of srId ({serviceRecordId}) (gen {generation} -> {GacsClientService.BackendGeneration}); discarding old-backend handle — re-hydrate will re-drive on the new backend.");
                            return;
                        }
                        // Set the finalized handle on the captured provider
                        if (capturedProvider != null)
                        {
                            // The provider gets the finalized handle before the registry is
                            // updated, so both refer to it when the configured-store marker is
                            // reconciled below.
                            capturedProvider.GacsClientHandle = result.Handle;
                        }

                        // Record the new handle (and its configUrl) and register the observer on it
                        // before purging the provisional handle minted by AsyncFetchDiscoveryDocument.
                        GacsHandleRegistry.RecordHandle(serviceRecordId, configUrl, result.Handle);
                        RegisterConfigurationObserver(result.Handle, serviceRecordId);
                        // The comparison ignores case, so a finalized handle string that differs
                        // from the provisional one only in letter case counts as the same handle
                        // and is not purged.
                        if (!string.IsNullOrWhiteSpace(previousHandleString) &&
                            !string.Equals(previousHandleString, result.Handle.HandleString, StringComparison.OrdinalIgnoreCase))
                        {
                            GacsHandleRegistry.PurgeHandleString(previousHandleString);
                        }

                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle success - ServiceRecord: {serviceRecordId}, Handle: {result.Handle.HandleString}");

                        // Refresh the configured-store marker for the newly added store.
                        GacsCommonFlow.ReconcileConfiguredStore(null);
                    }
                    else if (result.Error != null)
                    {
                        var error = result.Error;
                        string errorMessage = error.Description ?? "Unknown error";
                        int errorCode = error.Code;

                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle failed - ServiceRecord: {serviceRecordId}, ErrorCode: {errorCode}, Message: {errorMessage}");
                    }
                    else
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS AsyncFinalizeConfigurationAndGetHandle unexpected result state for service record: {serviceRecordId}");
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Exception in GACS AsyncFinalizeConfigurationAndGetHandle callback for service record: {serviceRecordId}", ex);
                }
            });
        }

        /// <summary>
        /// Resolves the gateway (LogonPoint) URL for an on-prem
        /// AuthManager store by sr-id, with a native fallback.
        /// </summary>
        internal static string ResolveOnPremGatewayUrl(string serviceRecordId, IProvider provider, out string gatewaySource)
        {
            // Primary: the registry-resolved per-sr-id LogonPoint.
            var registryGateway = ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(serviceRecordId);
            // gatewaySource reports which lookup produced the returned value. When both lookups
            // come back blank, the result is the native lookup's blank value and the source still
            // says native, so callers must test the returned URL, not the source.
            gatewaySource = "registry-logonpoint";
            if (string.IsNullOrWhiteSpace(registryGateway))
            {
                // Fallback: native lookup by the provider's config URL.
                registryGateway = GacsHandler.GetGatewayUrl(provider?.ConfigURL);
                gatewaySource = "native";
            }
            return registryGateway;
        }

        /// <summary>
        /// Builds the GACS configuration for <paramref name="configUrl"/>.
        /// For on-prem stores with a resolvable gateway URL, builds a gateway-aware configuration from the
        /// store, user, environment and channel. Otherwise falls back to
        /// <see cref="GacsConfigurationHelper.GetConfigurationByUrl"/>.
        /// </summary>
        private static IGacsConfigurationCLI BuildStoreConfiguration(IProvider provider, string configUrl, out ICtxErrorCLI error)
        {
            // Only the URL-based fallback sets error; a gateway-aware build returns with it still
            // null.
            error = null;
            try
            {
                // The gateway-aware build needs a provider with a service record id, an on-prem
                // store, a gateway URL, stored StoreInfo with a config URL for that id, a store
                // object and a configuration. If any step is missing, the code falls through to
                // the URL-based build. The configUrl parameter is not used on this path, because
                // the store data comes from the stored StoreInfo.
                if (provider != null &&
                    !string.IsNullOrWhiteSpace(provider.ServiceRecordId) &&
                    AuthHelper.IsOnPremStore(provider))
                {
                    // The gateway is resolved here only to choose the path; CreateGacsStore
                    // resolves it again when it builds the store.
                    var gatewayUrl = ResolveOnPremGatewayUrl(provider.ServiceRecordId, provider, out var gatewaySource);
                    if (!string.IsNullOrWhiteSpace(gatewayUrl))
                    {
                        var srInfo = cwaHelper.GetStoreInfoForServiceRecordId(provider.ServiceRecordId);
                        if (srInfo != null && !string.IsNullOrWhiteSpace(srInfo.configUrl))
                        {
                            var gws = CreateGacsStore(srInfo, provider);
                            if (gws != null)
                            {
                                var gu = GacsUserFactoryCLI.CreateUser(GacsConfigurationHelper.GetFixedUserDisambiguationId());
                                var gc = GacsConfigurationFactoryCLI.CreateConfiguration(GACSHybridUtility.GetGacsEnvironment(), gws, gu, GACSHybridUtility.GetGacsChannel());
                                if (gc != null)
                                {
                                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                        $"BuildStoreConfiguration: built gateway-aware config (gateway source={gatewaySource}) for on-prem gateway store srId ({provider.ServiceRecordId}); GetConfigurationByUrl alone is gatewayless until post-login (RFWIN-42354).");
                                    return gc;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions on the gateway-aware path are logged and the URL-based build still
                // runs, so callers get a configuration whenever that build succeeds.
                Tracer.GACS.Error($"BuildStoreConfiguration: gateway-aware build failed for srId ({provider?.ServiceRecordId}); falling back to GetConfigurationByUrl: {ex}.");
            }
            return GacsConfigurationHelper.GetConfigurationByUrl(configUrl, out error);
        }

        /// <summary>
        /// Builds the store object used by the discovery fetch, finalization and enrollment. After
        /// logging, it returns null for a null storeInfo, a null configUrl, a null factory result,
        /// or any exception while parsing URLs or creating the store; callers check for null. A
        /// null provider is replaced by currentProvider before the store type is chosen.
        /// </summary>
        private static IGacsStoreCLI CreateGacsStore(StoreInfo storeInfo, IProvider provider)
        {
            if (provider == null)
            {
                provider = currentProvider;
            }
            IGacsStoreCLI store = null;
            if (storeInfo != null)
            {
                if (storeInfo.configUrl != null)
                {
                    try
                    {
                        // The config URL is parsed into components first; any exception here is
                        // caught below and returns null.
                        var configUrlComponents = new UrlComponentsCLI(storeInfo.configUrl);
                        /* On-prem stores are built with the resolved gateway URL (when one is found);
                         * cloud and custom-portal stores are built without a gateway. The store's
                         * auth domain is passed as the domain override. */
                        UrlComponentsCLI gatewayUrlComponents = null;
                        // The store type is chosen as follows: on-prem providers give
                        // UnifiedWorkspace, possibly with gateway components; CustomPortalProvider
                        // instances give CustomPortal; everything else stays Cloud. Only the
                        // on-prem branch can set gateway components.
                        GacsStoreTypeCLI storeType = GacsStoreTypeCLI.Cloud;

                        if (AuthHelper.IsOnPremStore(provider))
                        {
                            storeType = GacsStoreTypeCLI.UnifiedWorkspace;

                            // Resolve the gateway URL for this sr-id: registry LogonPoint first,
                            // native lookup as fallback.
                            var onPremGatewayUrl = ResolveOnPremGatewayUrl(storeInfo.serviceRecordId, provider, out var resolvedGatewaySource);
                            // An on-prem store without a resolved gateway is still built, with
                            // null gateway components, rather than failing.
                            if (!string.IsNullOrWhiteSpace(onPremGatewayUrl))
                            {
                                gatewayUrlComponents = new UrlComponentsCLI(onPremGatewayUrl);
                                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"CreateGacsStore: resolved on-prem gateway '{UrlHandler.GetUrlForLogs(onPremGatewayUrl)}' (source={resolvedGatewaySource}) for srId ({storeInfo.serviceRecordId}), configUrl ({UrlHandler.GetUrlForLogs(storeInfo.configUrl)}).");
                            }
                            else
                            {
                                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"CreateGacsStore: no gateway resolved (registry+native empty) for srId ({storeInfo.serviceRecordId}), configUrl ({UrlHandler.GetUrlForLogs(storeInfo.configUrl)}); building direct on-prem store.");
                            }
                        }
                        else if (provider is CustomPortalProvider)
                        {
                            storeType = GacsStoreTypeCLI.CustomPortal;
                        }

                        // A null auth domain is passed as an empty domain override.
                        string domainOverride = storeInfo.authDomain ?? string.Empty;
                        store = GacsStoreFactoryCLI.CreateStore(storeType, configUrlComponents, gatewayUrlComponents, domainOverride);

                        if (store != null)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Successfully created IGacsStoreCLI object for store: " + storeInfo.configUrl + ", authDomain: " + domainOverride);
                        }
                        else
                        {
                            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "GacsStoreFactoryCLI.CreateStore returned null for store: " + storeInfo.configUrl);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Failed to create IGacsStoreCLI object: " + ex.Message, ex);
                        store = null;
                    }
                }
                else
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS failed: missing configUrl in store information");
                }
            }
            else
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS failed: storeInfo is null");
            }
            return store;
        }

        /// <summary>
        /// Returns the provider's handle string, or a blank value when none can be found. As side
        /// effects it makes this provider the currentProvider and caches a registry-resolved handle
        /// object on it. A null provider throws at the first dereference.
        /// </summary>
        public static string GetGacsHandleString(IProvider provider)
        {
            currentProvider = provider;
            if (currentProvider.GacsClientHandle == null)
            {
                currentProvider.GacsClientHandle = GacsHandleRegistry.GetGacsHandle(currentProvider);
            }
            var handleString = currentProvider.GacsClientHandle?.HandleString ?? string.Empty;
            // When neither the provider nor the registry yields a usable handle string,
            // ReconcileAndGetHandleString is asked for one. Only that string is returned; it is
            // not turned into a handle object here.
            if (string.IsNullOrWhiteSpace(handleString))
            {
                handleString = GacsHandleRegistry.ReconcileAndGetHandleString(provider);
            }

            if (string.IsNullOrWhiteSpace(handleString))
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"No GACS handle string found for ServiceRecordId {currentProvider.ServiceRecordId}.");
            }
            else
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Retrieved GACS handle string for ServiceRecordId ({currentProvider.ServiceRecordId}): {handleString}.");
            }

            return handleString;
        }

        /// <summary>
        /// Whether the store's public settings are configured in GACS. True = GACS-configured.
        ///
        /// Transient IPC timeouts are retried (<see cref="GacsRetryDelayMs"/> apart, up to
        /// <see cref="GacsMaxRetryAttempts"/>) before the result is returned; other errors are not retried.
        /// </summary>
        public static bool IsStoreGacsConfigured(string serviceRecordId)
        {
            try
            {
                // An unavailable service, a blank id, a missing handle or an exception all read as
                // not configured rather than as an error.
                if (gacsClientService == null || string.IsNullOrWhiteSpace(serviceRecordId)) return false;
                var handle = GacsHandleRegistry.GetGacsHandle(serviceRecordId);
                if (handle == null)
                {
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"IsStoreGacsConfigured: no handle for srId ({serviceRecordId}); treating as not GACS-configured.");
                    return false;
                }
                ICtxErrorCLI error = null;
                var configured = false;
                // Makes up to three calls with 200 ms sleeps between them, retrying only on code
                // 17. Example: errors 17, 17, 17 give three calls, two sleeps and a final log
                // showing the unresolved error; an error with any other code stops after one call.
                // The returned flag is the last call's value, even when that call also reported an
                // error.
                for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
                {
                    error = null;
                    configured = gacsClientService.IsPublicSettingsConfigured(handle, ref error);
                    if (error == null)
                        break;

                    bool transientTimeout = error.Code == GacsIpcTimeoutErrorCode;
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"IsStoreGacsConfigured: srId ({serviceRecordId}) attempt {attempt}/{GacsMaxRetryAttempts} error: {error.Description}{(transientTimeout ? string.Empty : "; not retrying (non-transient error)")}.");
                    if (!transientTimeout || attempt >= GacsMaxRetryAttempts)
                        break;
                    Thread.Sleep(GacsRetryDelayMs);
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"IsStoreGacsConfigured: srId ({serviceRecordId}) configured={configured}{(error != null ? $" (unresolved error: {error.Description})" : string.Empty)}.");
                return configured;
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"IsStoreGacsConfigured failed for srId ({serviceRecordId}): {ex}.");
                return false;
            }
        }

        /// <summary>
        /// Registers the configuration observer on an enrolled handle, exactly once per handle string.
        /// </summary>
        public static void RegisterConfigurationObserver(IGacsClientHandleCLI handle, string serviceRecordId)
        {
            // A null service, a null handle or a blank handle string returns without touching the
            // registry.
            if (gacsClientService == null || handle == null) return;
            var handleString = handle.HandleString;
            if (string.IsNullOrWhiteSpace(handleString)) return;

            // Write the handle -> sr-id map BEFORE the observer is added, so a ConfigurationChanged
            // event arriving right after registration can already be mapped to its store.
            var registeredInThisAttempt = false;
            try
            {
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    // The sr-id mapping is written even when the handle is already observed, so a
                    // later call can point a handle string at a different store. A blank sr-id
                    // leaves any existing mapping unchanged.
                    if (!string.IsNullOrWhiteSpace(serviceRecordId))
                    {
                        GacsHandleRegistry.HandleStringToServiceRecordId[handleString] = serviceRecordId;
                    }
                    // The handle string is claimed inside the lock, so concurrent callers for the
                    // same handle see Add return false and only the claimant calls the service.
                    // The claim is made before the IPC call so that the lock is not held during
                    // the call and its sleeps.
                    if (!GacsHandleRegistry.ObservedHandleStrings.Add(handleString))
                    {
                        return; // already observed
                    }
                    registeredInThisAttempt = true;
                }

                // Retry AddConfigurationObserver when it fails with an IPC timeout; other errors are not retried.
                CtxUtils.CLI.ICtxErrorCLI observerError = null;
                var observerOk = false;
                // Makes at most three calls, 200 ms apart, retrying only on code 17. A false
                // return with no error object counts as non-transient and stops at once.
                for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
                {
                    observerError = null;
                    observerOk = gacsClientService.AddConfigurationObserver(handle, gacsConfigObserver, ref observerError);
                    if (observerOk)
                        break;

                    bool transientTimeout = observerError != null && observerError.Code == GacsIpcTimeoutErrorCode;
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"RegisterConfigurationObserver: srId ({serviceRecordId}) attempt {attempt}/{GacsMaxRetryAttempts} failed to register observer{(observerError != null ? $", error: {observerError.Description}" : string.Empty)}{(transientTimeout ? string.Empty : "; not retrying (non-transient error)")}.");
                    if (!transientTimeout || attempt >= GacsMaxRetryAttempts)
                        break;
                    Thread.Sleep(GacsRetryDelayMs);
                }
                if (observerOk)
                {
                    // Clearing the flag is what keeps the claim, because the finally block removes
                    // the entry only while the flag is true. MarkObserverRegistered records the
                    // backend generation that was current at registration.
                    registeredInThisAttempt = false; // keep the observed entry
                    GacsHandleRegistry.MarkObserverRegistered(handleString, GacsClientService.BackendGeneration);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RegisterConfigurationObserver: observer registered for srId ({serviceRecordId}).");
                }
            }
            catch (Exception ex)
            {
                // An exception after the claim leaves the flag true, so the finally block still
                // releases the claim.
                Tracer.GACS.Error($"RegisterConfigurationObserver failed for srId ({serviceRecordId}): {ex}.");
            }
            finally
            {
                // Roll back the observed-handle entry if the observer could not be attached, so a
                // later attempt is not skipped as "already observed".
                if (registeredInThisAttempt)
                {
                    lock (GacsHandleRegistry.HandleMapLock)
                    {
                        GacsHandleRegistry.ObservedHandleStrings.Remove(handleString);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the observer for a store: uses its existing handle when one is known, otherwise
        /// enrolls the store (adds its configuration) and registers the observer on the returned handle.
        /// No-op for test dummy stores.
        /// </summary>
        public static void EnrollStoreAndRegisterObserver(IProvider provider)
        {
            if (gacsClientService == null || provider == null) return;
            var serviceRecordId = provider.ServiceRecordId;
            // Test dummy stores are synthetic fixtures; skip them outright.
            if (!string.IsNullOrWhiteSpace(serviceRecordId) && serviceRecordId.Contains("dummySRID")) return;

            // Capture the sr-id + configUrl now so the enroll callback below records the mapping
            // for this store even if the provider changes meanwhile.
            var srIdAtEnroll = serviceRecordId;
            var configUrlAtEnroll = provider.ConfigURL;

            try
            {
                // A re-enrolled store is no longer part of the "removed" set — clear any tombstone
                // left over from a previous removal so its (new) handle is tracked normally.
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    // Clearing the tombstone first means a removal requested before this call does
                    // not cancel the new enrollment. Only a removal that arrives while the add is
                    // in flight does.
                    if (!string.IsNullOrWhiteSpace(serviceRecordId))
                    {
                        GacsHandleRegistry.DeletedServiceRecordIds.Remove(serviceRecordId);
                    }
                }

                // A known handle only needs its observer ensured. RegisterConfigurationObserver
                // updates the sr-id mapping and returns early when the handle is already observed.
                var existingHandle = GacsHandleRegistry.GetGacsHandle(provider);
                if (existingHandle != null)
                {
                    RegisterConfigurationObserver(existingHandle, srIdAtEnroll);
                    return;
                }

                // Only one enrollment per store at a time.
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    // A blank sr-id skips the slot, so enrollments without an id are not
                    // de-duplicated and the finally blocks below have nothing to release.
                    if (!string.IsNullOrWhiteSpace(srIdAtEnroll) && !GacsHandleRegistry.EnrollingServiceRecordIds.Add(srIdAtEnroll))
                    {
                        Tracer.GACS.Trace($"EnrollStoreAndRegisterObserver: enrollment already in progress for srId ({srIdAtEnroll}); skipping duplicate.");
                        return;
                    }
                }
                // This is the generation at dispatch. If it has changed by the time a result
                // arrives, the retry wrapper stops retrying and the callback discards the result.
                var enrollGen = GacsClientService.BackendGeneration;
                // Tracks who owns the enrolling slot: this method owns it until the add is
                // dispatched, and from then on the callback does and releases it in its finally
                // block.
                var enrollmentDispatched = false;
                try
                {
                    // Gateway-aware configuration for on-prem gateway stores (same builder as RefreshConfigurationAfterLogin).
                    var configuration = BuildStoreConfiguration(provider, configUrlAtEnroll, out var buildError);
                    // A null configuration returns through the inner finally block, which releases
                    // the slot because nothing was dispatched.
                    if (configuration == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"EnrollStoreAndRegisterObserver: could not build configuration for srId ({srIdAtEnroll}), configUrl ({configUrlAtEnroll}){(buildError != null ? ": " + buildError.Description : string.Empty)}.");
                        return;
                    }
                    if (configuration.HasStoreDetails)
                    {
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"EnrollStoreAndRegisterObserver: srId ({srIdAtEnroll}) configUrl ({configUrlAtEnroll}) built config storeType={configuration.StoreDetails.StoreType}, gatewayUrl='{configuration.StoreDetails.GatewayUrlComponents?.GetUrl() ?? "<none>"}'.");
                    }
                    var callback = new GacsConfigurationCallbackCLI((result) =>
                    {
                        try
                        {
                            if (result != null && result.IsSuccess && result.Handle != null)
                            {
                                bool deletedDuringEnroll;
                                lock (GacsHandleRegistry.HandleMapLock)
                                {
                                    // Remove both tests for the tombstone and consumes it, so an
                                    // enrollment cancelled by a deletion is cancelled once and a
                                    // later enrollment starts clean.
                                    deletedDuringEnroll = !string.IsNullOrWhiteSpace(srIdAtEnroll)
                                        && GacsHandleRegistry.DeletedServiceRecordIds.Remove(srIdAtEnroll);
                                }
                                if (deletedDuringEnroll)
                                {
                                    ICtxErrorCLI cleanupError = null;
                                    // The service has already created this configuration, so it is
                                    // deleted rather than just left unrecorded; a cleanup error is
                                    // only logged.
                                    gacsClientService.RemoveAndDeleteGacsConfiguration(result.Handle, ref cleanupError);
                                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"EnrollStoreAndRegisterObserver: srId ({srIdAtEnroll}) was deleted during enrollment; removed its just-created configuration instead of recording it{(cleanupError != null ? $" (cleanup error: {cleanupError.Description})" : string.Empty)}.");
                                }
                                else if (GacsClientService.BackendGeneration != enrollGen)
                                {
                                    // A handle created before a backend flip is neither recorded
                                    // nor deleted by this branch.
                                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                        $"EnrollStoreAndRegisterObserver: backend flipped during enroll of srId ({srIdAtEnroll}) (gen {enrollGen} -> {GacsClientService.BackendGeneration}); discarding old-backend handle — re-hydrate will re-enroll.");
                                }
                                else
                                {
                                    // The handle is recorded before the observer is registered, as
                                    // in the finalize path, so the sr-id mapping exists before any
                                    // observer event can arrive.
                                    GacsHandleRegistry.RecordHandle(srIdAtEnroll, configUrlAtEnroll, result.Handle);
                                    RegisterConfigurationObserver(result.Handle, srIdAtEnroll);
                                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"EnrollStoreAndRegisterObserver: enrolled srId ({srIdAtEnroll}), handle: {result.Handle.HandleString}.");

                                    // Refresh the configured-store marker.
                                    GacsCommonFlow.ReconcileConfiguredStore(null);
                                }
                            }
                            else
                            {
                                // A null result and a failure without an Error object both log as
                                // "unknown error".
                                var errorMessage = result?.Error?.Description ?? "unknown error";
                                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"EnrollStoreAndRegisterObserver: AddConfigurationAndGetHandle failed for srId ({srIdAtEnroll}): {errorMessage}.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.GACS.Error($"EnrollStoreAndRegisterObserver callback error for srId ({srIdAtEnroll}): {ex}.");
                        }
                        finally
                        {
                            // Allow a future enroll for this store; only release the slot while the
                            // backend generation this attempt started on is still current.
                            lock (GacsHandleRegistry.HandleMapLock)
                            {
                                // After a backend flip this callback leaves the slot in place; a
                                // callback from an older generation never clears it.
                                if (!string.IsNullOrWhiteSpace(srIdAtEnroll) && enrollGen == GacsClientService.BackendGeneration)
                                {
                                    GacsHandleRegistry.EnrollingServiceRecordIds.Remove(srIdAtEnroll);
                                }
                            }
                        }
                    });

                    // Retry only an IPC timeout (17), a deadline (4) or a connection failure (14), and only
                    // while the backend generation is unchanged.
                    int addAttempt = 0;
                    GacsConfigurationCallbackCLI addWithRetry = null;
                    addWithRetry = new GacsConfigurationCallbackCLI((result) =>
                    {
                        // Retries on codes 17, 4 and 14 while addAttempt is below 3 and the
                        // generation is unchanged. Unlike the refresh path, the first add is not
                        // counted, so failures at counts 0, 1 and 2 retry and the failure at count
                        // 3 is forwarded: four adds in all. A success, a null result or any other
                        // code goes straight to callback.
                        if (result != null && !result.IsSuccess && result.Error != null &&
                            (result.Error.Code == GacsIpcTimeoutErrorCode ||
                             result.Error.Code == 4 ||
                             result.Error.Code == GacsIpcUnavailableErrorCode) &&
                            addAttempt < GacsMaxRetryAttempts &&
                            GacsClientService.BackendGeneration == enrollGen)
                        {
                            addAttempt++;
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                $"EnrollStoreAndRegisterObserver: AddConfigurationAndGetHandle transient failure for srId ({srIdAtEnroll}) (code {result.Error.Code}); retry {addAttempt}/{GacsMaxRetryAttempts} after {GacsRetryDelayMs}ms.");
                            // Re-issue after a short delay without blocking the SDK callback thread.
                            var retryConfiguration = configuration;
                            // The delay runs as a continuation, so the SDK callback thread returns
                            // at once. The same configuration object is reused for each attempt.
                            _ = Task.Delay(GacsRetryDelayMs).ContinueWith(_ =>
                            {
                                try
                                {
                                    gacsClientService.AsyncAddConfigurationAndGetHandle(retryConfiguration, addWithRetry);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.GACS.Error($"EnrollStoreAndRegisterObserver: retry re-issue failed for srId ({srIdAtEnroll}): {ex}.");
                                    // Invoke with the original (transient) error so the slot cleanup in
                                    // `callback`'s finally still runs when the re-issue throws.
                                    callback(result);
                                }
                            });
                            return;
                        }
                        callback(result);
                    });

                    // Any exception up to and including this call leaves enrollmentDispatched
                    // false, so the inner finally block releases the slot.
                    gacsClientService.AsyncAddConfigurationAndGetHandle(configuration, addWithRetry);
                    enrollmentDispatched = true; // slot now owned by the in-flight callback

                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"EnrollStoreAndRegisterObserver: AddConfigurationAndGetHandle initiated for srId ({srIdAtEnroll}), configUrl ({configUrlAtEnroll}).");
                }
                finally
                {
                    // Release the slot when no callback will run.
                    if (!enrollmentDispatched)
                    {
                        lock (GacsHandleRegistry.HandleMapLock)
                        {
                            if (!string.IsNullOrWhiteSpace(srIdAtEnroll))
                            {
                                GacsHandleRegistry.EnrollingServiceRecordIds.Remove(srIdAtEnroll);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors that escape the inner block are logged here, and this sr-id's enrolling
                // slot is removed.
                Tracer.GACS.Error($"EnrollStoreAndRegisterObserver failed for srId ({srIdAtEnroll}): {ex}.");
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    if (!string.IsNullOrWhiteSpace(srIdAtEnroll))
                    {
                        GacsHandleRegistry.EnrollingServiceRecordIds.Remove(srIdAtEnroll);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the GACS configuration after login:
        ///   1. Capture the provider's existing GACS handle, if any
        ///   2. Build a fresh configuration for this store (enrolls instead if none can be built)
        ///   3. Add the configuration, retrying transient timeouts
        ///   4. Hand the returned handle to <see cref="ApplyPostLoginAddResult"/>
        /// </summary>
        public static void RefreshConfigurationAfterLogin(IProvider provider)
        {
            // A null service or null provider returns without any registry change.
            if (gacsClientService == null || provider == null) return;

            // A store (re-)established by authentication is no longer removed: clear any tombstone.
            var serviceRecordId = provider.ServiceRecordId;
            var configUrl = provider.ConfigURL;
            lock (GacsHandleRegistry.HandleMapLock)
            {
                if (!string.IsNullOrWhiteSpace(serviceRecordId))
                {
                    GacsHandleRegistry.DeletedServiceRecordIds.Remove(serviceRecordId);
                }
            }

            // Only one refresh per store at a time.
            lock (GacsHandleRegistry.HandleMapLock)
            {
                // As with enrollment, a blank sr-id is never claimed, so duplicate refreshes for
                // such a provider are not blocked.
                if (!string.IsNullOrWhiteSpace(serviceRecordId) && !GacsHandleRegistry.RefreshingServiceRecordIds.Add(serviceRecordId))
                {
                    Tracer.GACS.Trace($"RefreshConfigurationAfterLogin: refresh already in progress for srId ({serviceRecordId}); skipping duplicate.");
                    return;
                }
            }
            // Capture the generation BEFORE the async refresh, so a result that arrives after a
            // backend flip is discarded.
            var refreshGen = GacsClientService.BackendGeneration;

            // Stays true until the add is dispatched. Every return or exception before that,
            // including the enroll fallback, releases the refresh slot in the finally block below.
            var cleanupNeeded = true;
            try
            {
                // The existing handle and its string are captured before the add, so
                // ApplyPostLoginAddResult can compare them with the new handle and remove the old
                // configuration when it is replaced.
                var oldHandle = GacsHandleRegistry.GetGacsHandle(provider);
                var oldHandleString = oldHandle?.HandleString;

                ICtxErrorCLI buildError = null;
                // On the test-builder path buildError stays null, so the log below shows no error
                // text.
                var configuration = _configurationBuilderOverride != null
                    ? _configurationBuilderOverride(configUrl)
                    : BuildStoreConfiguration(provider, configUrl, out buildError);
                if (configuration == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: could not build configuration for srId ({serviceRecordId}), configUrl ({configUrl}){(buildError != null ? ": " + buildError.Description : string.Empty)}; enrolling instead.");
                    // The fallback runs while this refresh still holds its slot. Enrollment uses
                    // its own slot set, so it is not blocked, and the refresh slot is freed by the
                    // finally block when this method returns.
                    EnrollStoreAndRegisterObserver(provider);
                    return;
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: srId ({serviceRecordId}) adding final configuration to compare against existing handle '{oldHandleString ?? "<none>"}'.");

                var callback = new GacsConfigurationCallbackCLI((result) =>
                {
                    try
                    {
                        // Any failure, including one that remains after retries, is only logged.
                        // No enroll fallback runs here and the old handle stays recorded.
                        if (result == null || !result.IsSuccess || result.Handle == null)
                        {
                            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: post-login AddConfiguration failed for srId ({serviceRecordId}): {result?.Error?.Description ?? "unknown error"}.");
                            return;
                        }
                        // refreshGen becomes dispatchGeneration, so ApplyPostLoginAddResult drops
                        // the handle if the backend flipped in the meantime.
                        ApplyPostLoginAddResult(serviceRecordId, configUrl, oldHandle, oldHandleString, result.Handle, refreshGen);
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin callback failed for srId ({serviceRecordId}).", ex);
                    }
                    finally
                    {
                        // The callback owns this store's refresh slot once the add is dispatched.
                        lock (GacsHandleRegistry.HandleMapLock)
                        {
                            // Unlike enrollment, the refresh slot is released whatever the current
                            // generation is.
                            if (!string.IsNullOrWhiteSpace(serviceRecordId))
                            {
                                GacsHandleRegistry.RefreshingServiceRecordIds.Remove(serviceRecordId);
                            }
                        }
                    }
                });

                // Re-issue the add on a transient IPC timeout (17) or deadline (4).
                var addAttempt = 0;
                GacsConfigurationCallbackCLI addWithRetry = null;
                addWithRetry = new GacsConfigurationCallbackCLI((result) =>
                {
                    // Counts the same way as the public-document fetch: the first add is attempt
                    // 1, so codes 17 or 4 are retried at most twice, three adds in all, re-issued
                    // immediately from the callback. Code 14 is not retried on this path.
                    if (result != null && !result.IsSuccess && result.Error != null
                        && (result.Error.Code == GacsIpcTimeoutErrorCode || result.Error.Code == 4)
                        && addAttempt < GacsMaxRetryAttempts)
                    {
                        addAttempt++;
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"RefreshConfigurationAfterLogin: post-login AddConfiguration timed out for srId ({serviceRecordId}) (code {result.Error.Code}); retry {addAttempt}/{GacsMaxRetryAttempts}.");
                        gacsClientService.AsyncAddConfigurationAndGetHandle(configuration, addWithRetry);
                        return;
                    }
                    callback(result);
                });

                addAttempt++;
                gacsClientService.AsyncAddConfigurationAndGetHandle(configuration, addWithRetry);
                cleanupNeeded = false; // the in-flight add owns this store's refresh cycle now
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin failed for srId ({provider?.ServiceRecordId}).", ex);
            }
            finally
            {
                if (cleanupNeeded)
                {
                    lock (GacsHandleRegistry.HandleMapLock)
                    {
                        if (!string.IsNullOrWhiteSpace(serviceRecordId))
                        {
                            GacsHandleRegistry.RefreshingServiceRecordIds.Remove(serviceRecordId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delivers a post-login AddConfiguration result: discards it when the backend flipped, removes it
        /// when the store was deleted during the refresh, otherwise records the new handle (replacing and
        /// purging the old one when it changed), re-registers the observer and initiates a full sync.
        /// </summary>
        internal static void ApplyPostLoginAddResult(string serviceRecordId, string configUrl, IGacsClientHandleCLI oldHandle, string oldHandleString, IGacsClientHandleCLI newHandle, int dispatchGeneration = -1)
        {
            // Returns before any check or side effect when there is no new handle.
            if (newHandle == null) return;
            // The default of -1 skips the generation check, for callers that pass no dispatch
            // generation. Example: a refresh dispatched at generation 5 with the backend now at 6
            // is neither recorded nor deleted.
            if (dispatchGeneration >= 0 && dispatchGeneration != GacsClientService.BackendGeneration)
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"RefreshConfigurationAfterLogin: backend flipped during refresh of srId ({serviceRecordId}) (gen {dispatchGeneration} -> {GacsClientService.BackendGeneration}); discarding old-backend handle — re-hydrate will re-enroll.");
                return;
            }
            // A store deleted while this refresh was in flight must not be recorded
            // (it would resurrect the store).
            bool deletedWhileRefreshing;
            // Consuming the tombstone here means the deletion cancels only this result, and a
            // later re-addition of the store is not blocked by it.
            lock (GacsHandleRegistry.HandleMapLock)
            {
                deletedWhileRefreshing = !string.IsNullOrWhiteSpace(serviceRecordId)
                    && GacsHandleRegistry.DeletedServiceRecordIds.Remove(serviceRecordId);
            }
            if (deletedWhileRefreshing)
            {
                // The service has already created this configuration, so it is deleted; a cleanup
                // error is only logged.
                ICtxErrorCLI cleanupError = null;
                gacsClientService.RemoveAndDeleteGacsConfiguration(newHandle, ref cleanupError);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"RefreshConfigurationAfterLogin: srId ({serviceRecordId}) was deleted during refresh; removed its just-added configuration instead of recording it{(cleanupError != null ? $" (cleanup error: {cleanupError.Description})" : string.Empty)}.");
                return;
            }
            // DecidePostLoginAction compares the old and new handle strings. The switch handles
            // ForceSync and ReplaceHandle, and any other value takes the default branch, which
            // does the same as ForceSync.
            var action = GacsCommonDecisions.DecidePostLoginAction(oldHandleString, newHandle.HandleString);
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: srId ({serviceRecordId}) action={action} (old='{oldHandleString ?? "<none>"}', new='{newHandle.HandleString}').");

            switch (action)
            {
                case PostLoginAction.ForceSync:
                    // The new handle is recorded and observed. On this branch the old handle, if
                    // any, is neither removed from the service nor purged from the registry.
                    GacsHandleRegistry.RecordHandle(serviceRecordId, configUrl, newHandle);
                    RegisterConfigurationObserver(newHandle, serviceRecordId);
                    break;

                case PostLoginAction.ReplaceHandle:
                {
                    // The store counts as active when the configured-store SRID matches it,
                    // ignoring case. Only then is the marker cleared and restored later.
                    var wasActiveStore = string.Equals(GacsRegistryUtility.GetGACSConfiguredStoreSRID(),
                        serviceRecordId, StringComparison.OrdinalIgnoreCase);
                    if (wasActiveStore)
                    {
                        // Clear the configured-store marker for the whole replacement window.
                        GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
                    }

                    // The old configuration is removed from the service once, without retry. A
                    // failure is only logged, and the new handle is recorded anyway.
                    if (oldHandle != null)
                    {
                        ICtxErrorCLI removeError = null;
                        var removeResult = gacsClientService.RemoveAndDeleteGacsConfiguration(oldHandle, ref removeError);
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: srId ({serviceRecordId}) removed stale handle '{oldHandleString}' removed={removeResult}{(removeError != null ? $", error: {removeError.Description}" : string.Empty)}.");
                    }

                    // Record the new handle and register its observer BEFORE purging the old handle string.
                    GacsHandleRegistry.RecordHandle(serviceRecordId, configUrl, newHandle);
                    RegisterConfigurationObserver(newHandle, serviceRecordId);
                    // Purging the old string only after the new handle is recorded keeps the sr-id
                    // mapped to a handle throughout the swap.
                    if (!string.IsNullOrWhiteSpace(oldHandleString))
                    {
                        GacsHandleRegistry.PurgeHandleString(oldHandleString);
                    }

                    // Restore the configured-store marker once the replacement is recorded.
                    if (wasActiveStore)
                    {
                        GacsRegistryUtility.SetGACSConfiguredStoreSRID(serviceRecordId);
                    }
                    break;
                }

                default:
                    GacsHandleRegistry.RecordHandle(serviceRecordId, configUrl, newHandle);
                    RegisterConfigurationObserver(newHandle, serviceRecordId);
                    break;
            }

            // Force a full sync of the store's documents on the new handle.
            gacsClientService.AsyncSyncDocuments(newHandle, GacsDocumentsSyncTypeCLI.Full, syncResult =>
            {
                // Only a failed or null sync result is logged; a success is silent and nothing
                // here waits for the sync.
                if (syncResult == null || !syncResult.IsSuccess)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RefreshConfigurationAfterLogin: post-login force-sync failed for srId ({serviceRecordId}): {syncResult?.Error?.ToJson()}.");
                }
            });

            // Refresh the configured-store marker.
            GacsCommonFlow.ReconcileConfiguredStore(null);
        }

        /// <summary>
        /// Removes a store's GACS configuration and observer. A store with an in-flight enroll/refresh, or
        /// without a handle yet, is tombstoned so the pending callback cancels instead of recording it.
        /// Clears every registry entry that refers to the store's handle.
        /// </summary>
        public static void RemoveConfigurationAndObserver(string serviceRecordId)
        {
            try
            {
                if (gacsClientService == null || string.IsNullOrWhiteSpace(serviceRecordId)) return;
                // The handle is looked up before taking the lock and is used both for the service
                // calls and for the registry cleanup below.
                var handle = GacsHandleRegistry.GetGacsHandle(serviceRecordId);
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    // A store with an in-flight enroll or refresh is tombstoned even when it has a
                    // handle, so the pending callback deletes its new configuration instead of
                    // recording it.
                    if (GacsHandleRegistry.RefreshingServiceRecordIds.Contains(serviceRecordId) ||
                        GacsHandleRegistry.EnrollingServiceRecordIds.Contains(serviceRecordId))
                    {
                        GacsHandleRegistry.DeletedServiceRecordIds.Add(serviceRecordId);
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveConfigurationAndObserver: srId ({serviceRecordId}) has an in-flight enroll/refresh; tombstoned so its callback cancels instead of resurrecting the store.");
                    }
                }

                if (handle != null)
                {
                    ICtxErrorCLI observerError = null;
                    // The observer-removal error is ignored; configuration removal proceeds either
                    // way.
                    gacsClientService.RemoveConfigurationObserver(handle, gacsConfigObserver, ref observerError);

                    ICtxErrorCLI removeError = null;
                    var removed = false;
                    // Makes at most three RemoveAndDelete calls, retrying only on code 17 with 200
                    // ms between them.
                    for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
                    {
                        removeError = null;
                        removed = gacsClientService.RemoveAndDeleteGacsConfiguration(handle, ref removeError);
                        if (removed)
                            break;

                        bool transientTimeout = removeError != null && removeError.Code == GacsIpcTimeoutErrorCode;
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"RemoveConfigurationAndObserver: srId ({serviceRecordId}) RemoveAndDelete attempt {attempt}/{GacsMaxRetryAttempts} returned removed=False{(removeError != null ? $", error: {removeError.Description}" : string.Empty)}{(transientTimeout ? string.Empty : "; not retrying (non-transient error)")}.");
                        if (!transientTimeout || attempt >= GacsMaxRetryAttempts)
                            break;
                        Thread.Sleep(GacsRetryDelayMs);
                    }
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveConfigurationAndObserver: srId ({serviceRecordId}) removed={removed}{(removeError != null ? $", error: {removeError.Description}" : string.Empty)}.");
                }
                else
                {
                    // Without a handle the tombstone is added unconditionally. It stays until a
                    // callback consumes it or the next enroll or refresh for this sr-id clears it.
                    lock (GacsHandleRegistry.HandleMapLock)
                    {
                        GacsHandleRegistry.DeletedServiceRecordIds.Add(serviceRecordId);
                    }
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveConfigurationAndObserver: no handle yet for srId ({serviceRecordId}); tombstoned to cancel any in-flight enrollment.");
                }

                lock (GacsHandleRegistry.HandleMapLock)
                {
                    string handleString = null;
                    // The handle string recorded for this sr-id takes precedence over the
                    // looked-up handle's string, and only that one string is cleaned below.
                    if (GacsHandleRegistry.GacsHandlesDict.TryGetValue(serviceRecordId, out var recordedHandleString) && !string.IsNullOrWhiteSpace(recordedHandleString))
                    {
                        handleString = recordedHandleString;
                    }
                    else if (handle != null && !string.IsNullOrWhiteSpace(handle.HandleString))
                    {
                        handleString = handle.HandleString;
                    }

                    if (!string.IsNullOrWhiteSpace(handleString))
                    {
                        // ObservedHandleStrings loses the entry as well, so a later re-add of the
                        // same handle string registers the observer again.
                        GacsHandleRegistry.GacsHandleStringToGacsHandleObjDict.Remove(handleString);
                        GacsHandleRegistry.HandleStringToServiceRecordId.Remove(handleString);
                        GacsHandleRegistry.ObservedHandleStrings.Remove(handleString);
                        // Keys are collected first so the dictionary is not modified while it is
                        // being enumerated. The comparison ignores case: with {"A": "h1", "B":
                        // "H1"} and handle string h1, both A and B are removed.
                        var staleKeys = new List<string>();
                        foreach (var kv in GacsHandleRegistry.GacsHandlesDict)
                        {
                            if (string.Equals(kv.Value, handleString, StringComparison.OrdinalIgnoreCase))
                            {
                                staleKeys.Add(kv.Key);
                            }
                        }
                        foreach (var key in staleKeys)
                        {
                            GacsHandleRegistry.GacsHandlesDict.Remove(key);
                        }
                    }
                    // The sr-id entry and its synced flag are removed even when no handle string
                    // was found.
                    GacsHandleRegistry.GacsHandlesDict.Remove(serviceRecordId);
                    GacsHandleRegistry.SyncedServiceRecordIds.Remove(serviceRecordId);
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"RemoveConfigurationAndObserver failed for srId ({serviceRecordId}): {ex}.");
            }
        }

        /// <summary>
        /// Asks GACS to sync every enrolled store's documents if their refresh is due.
        /// </summary>
        public static void SyncGacsEnrolledStoresSettingsIfDue()
        {
            try
            {
                if (gacsClientService == null) return;

                // The handles are copied under the lock and the sync calls are made after it, so
                // HandleMapLock is not held across service calls.
                var handles = new List<KeyValuePair<string, IGacsClientHandleCLI>>();
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    foreach (var kv in GacsHandleRegistry.GacsHandleStringToGacsHandleObjDict)
                    {
                        string srId;
                        GacsHandleRegistry.HandleStringToServiceRecordId.TryGetValue(kv.Key, out srId);
                        // The sr-id from the reverse map labels the log lines; a handle without
                        // one is labelled by its handle string.
                        handles.Add(new KeyValuePair<string, IGacsClientHandleCLI>(srId ?? kv.Key, kv.Value));
                    }
                }

                if (handles.Count == 0)
                {
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "SyncGacsEnrolledStoresSettingsIfDue: no enrolled GACS stores to sync.");
                    return;
                }

                foreach (var entry in handles)
                {
                    var srId = entry.Key;
                    var handle = entry.Value;
                    // Each sync is asynchronous. The summary count below includes null entries
                    // that were skipped and syncs that later fail.
                    if (handle == null) continue;
                    gacsClientService.AsyncSyncDocuments(handle, GacsDocumentsSyncTypeCLI.SyncRefreshDue, syncResult =>
                    {
                        if (syncResult != null && syncResult.IsSuccess)
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"SyncGacsEnrolledStoresSettingsIfDue: sync completed for srId ({srId}).");
                        }
                        else
                        {
                            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"SyncGacsEnrolledStoresSettingsIfDue: sync failed for srId ({srId}): {syncResult?.Error?.ToJson()}.");
                        }
                    });
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"SyncGacsEnrolledStoresSettingsIfDue: initiated SyncRefreshDue for {handles.Count} enrolled store(s).");
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"SyncGacsEnrolledStoresSettingsIfDue failed: {ex}.");
            }
        }
        /// <summary>
        /// Removes and deletes the common GACS configuration for every known handle when handing
        /// ownership back to the legacy backend, then resets the handle registry. The configured-store
        /// SRID marker is captured before and restored afterwards.
        /// </summary>
        internal static void RemoveAndDeleteAllCommonConfigsForFlipToLegacy()
        {
            // The service is read once, so every removal below goes to the same instance even if
            // the test override changes meanwhile.
            var service = gacsClientService;
            if (service == null) return;
            // Preserve the SRID marker across the teardown.
            string preservedSrId = null;
            // The marker is captured and cleared before the teardown. If that fails, preservedSrId
            // stays null, and the finally block still passes that null to RestoreSridForFlip.
            try { preservedSrId = GacsCommonFlow.CaptureAndClearSridForFlip(); } catch (Exception ex) { Tracer.GACS.Error($"RemoveAndDeleteAllCommonConfigsForFlipToLegacy: failed to capture/clear SRID: {ex}."); }
            var handles = new List<IGacsClientHandleCLI>();
            var attempted = 0;
            try
            {
                lock (GacsHandleRegistry.HandleMapLock)
                {
                    // The same handle object can appear under several strings; the Contains check
                    // drops repeats so each object is removed once.
                    foreach (var h in GacsHandleRegistry.GacsHandleStringToGacsHandleObjDict.Values)
                    {
                        if (h != null && !handles.Contains(h)) handles.Add(h);
                    }
                }
                // Each handle gets up to three removal calls, 200 ms apart, retried only on code
                // 17. Exceptions are ignored so one bad handle does not stop the rest. The
                // registry is reset after this loop however many removals succeed.
                foreach (var handle in handles)
                {
                    try
                    {
                        ICtxErrorCLI removeError = null;
                        var removed = false;
                        for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
                        {
                            removeError = null;
                            removed = service.RemoveAndDeleteGacsConfiguration(handle, ref removeError);
                            if (removed) break;
                            if (!(removeError != null && removeError.Code == GacsIpcTimeoutErrorCode) || attempt >= GacsMaxRetryAttempts) break;
                            Thread.Sleep(GacsRetryDelayMs);
                        }
                        // attempted counts only successful removals, so the final log reads as
                        // successes out of distinct handles.
                        if (removed) { attempted++; }
                        else
                        {
                            // Best-effort: a soft miss is only traced.
                            Tracer.GACS.Trace($"RemoveAndDeleteAllCommonConfigsForFlipToLegacy: remove returned false{(removeError != null ? $", error: {removeError.Description}" : string.Empty)} (skipped; stale settings self-heal on flip back to common).");
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.GACS.Trace($"RemoveAndDeleteAllCommonConfigsForFlipToLegacy: ignoring remove error: {ex.Message}.");
                    }
                }
                // Common configs are wholly removed: drop every cached handle.
                GacsHandleRegistry.ResetForBackendFlip();
            }
            finally
            {
                // Restore the preserved SRID marker.
                try { GacsCommonFlow.RestoreSridForFlip(preservedSrId); } catch (Exception ex) { Tracer.GACS.Error($"RemoveAndDeleteAllCommonConfigsForFlipToLegacy: failed to restore SRID: {ex}."); }
            }
            // This line is not reached if the try block throws outside the per-handle catch; the
            // SRID is still restored by the finally block.
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveAndDeleteAllCommonConfigsForFlipToLegacy: removed {attempted}/{handles.Count} common config(s); SRID preserved ('{preservedSrId}').");
        }

        /// <summary>
        /// Deletes legacy's shared-config settings for the flip to common. The SRID marker is not touched here.
        /// </summary>
        internal static void DeleteLegacySettingsForFlipToCommon()
        {
            try
            {
                // The shared-config SDK is initialized before its files are deleted. A failure in
                // either step is logged and the method returns normally.
                ConfigUtils.CWAShareConfigSdkInit("");
                ConfigUtils.DeleteSharedConfigFiles(false);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "DeleteLegacySettingsForFlipToCommon: deleted legacy shared-config settings for the flip to common.");
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"DeleteLegacySettingsForFlipToCommon: failed to delete legacy settings: {ex}.");
            }
        }

        /// <summary>
        /// Clears the GACS handle of every provider on a backend flip, so no stale handle is handed back.
        /// </summary>
        internal static void ClearAllProviderHandlesForFlip(List<IProvider> providers)
        {
            // A null list and null entries are skipped. A setter exception is traced for that
            // provider, so the remaining providers are still cleared.
            if (providers == null) return;
            foreach (var provider in providers)
            {
                if (provider == null) continue;
                try { provider.GacsClientHandle = null; }
                catch (Exception ex) { Tracer.GACS.Trace($"ClearAllProviderHandlesForFlip: ignoring error nulling handle for srId ({provider.ServiceRecordId}): {ex.Message}."); }
            }
        }

        /// <summary>
        /// Builds the GACS configuration used by the reset hooks from the store's config URL.
        /// </summary>
        private static IGacsConfigurationCLI BuildGacsConfigurationForReset(StoreInfo storeInfo, out ICtxErrorCLI error)
        {
            // The build is always URL-based, never gateway-aware. storeInfo must be non-null; the
            // reset loop ensures this by skipping null entries and blank config URLs.
            return GacsConfigurationHelper.GetConfigurationByUrl(storeInfo.configUrl, out error);
        }

        /// <summary>
        /// Reset hook: removes the service's configuration for every known store. Each store's
        /// configuration is added to obtain the live service-backed handle, then that handle is removed.
        /// Returns the number of store configurations removed.
        /// </summary>
        public static int RemoveAllStoresGacsConfigurationForReset()
        {
            // Runs synchronously: for each store it blocks on an add (up to 10 s per attempt) and
            // then on the removal, so the total time grows with the number of stores.
            var removed = 0;
            try
            {
                if (gacsClientService == null)
                {
                    Tracer.GACS.Trace("RemoveAllStoresGacsConfigurationForReset: GACS client service not available; skipping.");
                    return removed;
                }
                // A null list returns 0. An empty list runs the loop zero times and logs "removed
                // 0 of 0".
                var storeInfoList = cwaHelper.GetAllStoreInfo();
                if (storeInfoList == null)
                {
                    Tracer.GACS.Trace("RemoveAllStoresGacsConfigurationForReset: no stores to remove.");
                    return removed;
                }
                var candidates = 0;
                foreach (var storeInfo in storeInfoList)
                {
                    // candidates counts stores that have a config URL; removed counts only those
                    // whose handle was obtained and then removed. Example: five stores, one
                    // without a config URL and one whose add fails, give "removed 3 of 4" if the
                    // rest succeed.
                    if (storeInfo == null || string.IsNullOrWhiteSpace(storeInfo.configUrl)) continue;
                    candidates++;
                    try
                    {
                        var configuration = BuildGacsConfigurationForReset(storeInfo, out var buildError);
                        if (configuration == null)
                        {
                            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveAllStoresGacsConfigurationForReset: could not build configuration for srId ({storeInfo.serviceRecordId}), configUrl ({UrlHandler.GetUrlForLogs(storeInfo.configUrl)}){(buildError != null ? ": " + buildError.Description : string.Empty)}; skipping.");
                            continue;
                        }
                        // The add is issued only to obtain a live handle for this store's
                        // configuration, which is then removed at once.
                        var handle = ResolveHandleForResetViaAdd("srId (" + storeInfo.serviceRecordId + ")",
                            cb => gacsClientService.AsyncAddConfigurationAndGetHandle(configuration, cb));
                        if (handle != null && RemoveResolvedConfigurationForReset(handle, "srId (" + storeInfo.serviceRecordId + ")"))
                        {
                            removed++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.GACS.Error($"RemoveAllStoresGacsConfigurationForReset: failed for srId ({storeInfo?.serviceRecordId}): {ex}.");
                    }
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveAllStoresGacsConfigurationForReset: removed {removed} of {candidates} store configuration(s).");
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"RemoveAllStoresGacsConfigurationForReset failed: {ex}.");
            }
            return removed;
        }

        /// <summary>
        /// Reset hook: removes the service's hybrid GACS configuration. Reads gacsMetaData from the
        /// hybrid metadata file, deletes the file, rebuilds the hybrid configuration from that payload,
        /// asks GACS to add it for a service-backed handle, and removes that handle.
        /// Returns true when a hybrid configuration handle was obtained and its removal attempted.
        /// </summary>
        public static bool RemoveHybridGacsConfigurationForReset()
        {
            try
            {
                if (gacsClientService == null)
                {
                    Tracer.GACS.Trace("RemoveHybridGacsConfigurationForReset: GACS client service not available; skipping.");
                    return false;
                }
                // The metadata file lives under local application data. Without it there is
                // nothing to rebuild, and the method returns false.
                var hybridFilePath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Obrotro\\Receiver\\Storage", "cwa_gacs_metadata.json");
                if (!System.IO.File.Exists(hybridFilePath))
                {
                    Tracer.GACS.Trace("RemoveHybridGacsConfigurationForReset: no hybrid metadata file; nothing to remove.");
                    return false;
                }
                string gacsMetadataPayload = null;
                try
                {
                    // The file must be a JSON object with string values. A parse failure is logged
                    // and leaves the payload null, which returns false below.
                    var parsed = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(hybridFilePath));
                    parsed?.TryGetValue("gacsMetaData", out gacsMetadataPayload);
                }
                catch (Exception ex)
                {
                    Tracer.GACS.Error($"RemoveHybridGacsConfigurationForReset: failed to parse hybrid metadata file: {ex}.");
                }
                // The file is deleted before the payload is checked or the add is issued, so a
                // failed parse, an empty payload or a failed add still leaves no file behind.
                TryDeleteFile(hybridFilePath);
                if (string.IsNullOrWhiteSpace(gacsMetadataPayload))
                {
                    Tracer.GACS.Trace("RemoveHybridGacsConfigurationForReset: hybrid metadata empty; nothing to remove.");
                    return false;
                }
                // Payload: an empty service record plus the stored metadata.
                var payload = JsonConvert.SerializeObject(new
                {
                    sr = string.Empty,
                    serviceMetadata = gacsMetadataPayload,
                });
                // The user is built from the fixed disambiguation id, as in the gateway-aware
                // configuration build.
                var user = GacsUserFactoryCLI.CreateUser(GacsConfigurationHelper.GetFixedUserDisambiguationId());
                var httpHeaders = new Dictionary<string, string>
                {
                    { "Obrotro-Client-InstallMetadata", GacsRegistryUtility.GetInstallMetadataHeaderValue() }
                };
                // Uses the same blocking add-and-wait as the per-store reset, but through the
                // hybrid JSON add with the channel, the environment and the install-metadata
                // header.
                var handle = ResolveHandleForResetViaAdd("hybrid store", cb =>
                    gacsClientService.AsyncAddHybridConfigurationFromJsonAndGetHandle(
                        payload, user, GACSHybridUtility.GetGacsChannel(), GACSHybridUtility.GetGacsEnvironment(), httpHeaders, cb));
                if (handle == null)
                {
                    return false;
                }
                // true is returned once a handle was obtained, whatever the removal result.
                RemoveResolvedConfigurationForReset(handle, "hybrid store");
                return true;
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"RemoveHybridGacsConfigurationForReset failed: {ex}.");
                return false;
            }
        }

        /// <summary>
        /// Deletion failures are logged under the hybrid reset's name, since that reset is the
        /// caller.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"RemoveHybridGacsConfigurationForReset: failed to delete file '{path}': {ex}.");
            }
        }

        /// <summary>
        /// Removes a configuration in a blocking loop, retrying on codes 17 and 4. Example: errors
        /// 17, then 4, then 17 give three calls, two 200 ms sleeps and false. Any other failure
        /// returns false after one call.
        /// </summary>
        internal static bool RemoveResolvedConfigurationForReset(IGacsClientHandleCLI handle, string context)
        {
            if (gacsClientService == null || handle == null) return false;
            // Best-effort: transient IPC timeouts (17) and deadlines (4) are retried; any other
            // failure returns false.
            for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
            {
                ICtxErrorCLI error = null;
                var removed = gacsClientService.RemoveAndDeleteGacsConfiguration(handle, ref error);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"RemoveResolvedConfigurationForReset: {context} removed={removed} (attempt {attempt}/{GacsMaxRetryAttempts}){(error != null ? $", error: {error.Description}" : string.Empty)}.");
                if (removed) return true;
                if (error != null && (error.Code == GacsIpcTimeoutErrorCode || error.Code == 4) && attempt < GacsMaxRetryAttempts)
                {
                    Thread.Sleep(GacsRetryDelayMs);
                    continue;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Issues an add and returns the handle the service returned inline, retrying transient IPC
        /// timeout / deadline failures.
        /// </summary>
        private static IGacsClientHandleCLI ResolveHandleForResetViaAdd(string context, Action<GacsConfigurationCallbackCLI> issueAdd)
        {
            // Turns the async add into a blocking call. Each attempt creates fresh locals, so a
            // callback that arrives after its attempt timed out writes only into that attempt's
            // variables and cannot affect a later attempt.
            for (var attempt = 1; attempt <= GacsMaxRetryAttempts; attempt++)
            {
                var completionEvent = new ManualResetEventSlim(false);
                IGacsClientHandleCLI handle = null;
                // errorCode stays 0 when the result is null or has no Error. 0 is not a transient
                // code, so that case stops retrying unless the wait itself timed out.
                var errorCode = 0;
                var callback = new GacsConfigurationCallbackCLI((result) =>
                {
                    try
                    {
                        if (result != null && result.IsSuccess && result.Handle != null)
                        {
                            handle = result.Handle;
                            return;
                        }
                        if (result?.Error != null)
                        {
                            errorCode = result.Error.Code;
                        }
                    }
                    finally
                    {
                        // The event is set in finally, so the waiting thread wakes on success, on
                        // failure or on a null result.
                        completionEvent.Set();
                    }
                });
                issueAdd(callback);
                // A 10-second wait with no callback counts as transient, like codes 17 and 4.
                // Worst case: three 10 s waits plus two 200 ms sleeps, about 30.4 s, before null
                // is returned.
                var finished = completionEvent.Wait(TimeSpan.FromSeconds(10));
                if (handle != null) return handle;
                bool transientTimeout = !finished || errorCode == GacsIpcTimeoutErrorCode || errorCode == 4;
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"ResolveHandleForResetViaAdd: {context} could not obtain handle (attempt {attempt}/{GacsMaxRetryAttempts}; {(finished ? $"error code {errorCode}" : "timed out")}).");
                if (!transientTimeout || attempt >= GacsMaxRetryAttempts) break;
                Thread.Sleep(GacsRetryDelayMs);
            }
            return null;
        }
    }
}
