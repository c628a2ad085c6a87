/*
 * Keeps the client's GACS settings in step with its stores. It reacts to store-add, login,
 * store-deletion and exit events, and in the legacy flow it also runs two periodic timers. Each
 * entry point first checks Config.IsCommonGacsLibraryFlowEnabled; when that flag is on, the work
 * goes to the common-flow classes. Otherwise the legacy path discovers settings endpoints per
 * store, saves the signed discovery response as JSON under
 * LocalApplicationData\Obrotro\Receiver\Storage, re-verifies that file, and builds a pre-auth or
 * post-auth request for ConfigUtils.FetchAppConfigV2Settings. Registry timestamps throttle
 * discovery and fetches, and the store list passed to Register is shared static state.
 */
using AccountConfig.GACS;
using AccountConfigLib;
using BrandingHelper;
using MeldeTo.CLI;
using Dazzle;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Logger;
using Dazzle.Model;
using LibGacsClientService.Net;
using Newtonsoft.Json;
using SentryCrashReportingHelper;
using Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using UtilityDotNet;

namespace AccountConfig
{
    /// <summary>
    /// Static, so the timers, the registration flag and the store list below are shared by every
    /// caller in the process and by the timer callbacks running on thread-pool threads. Marked
    /// Windows-only; it also shows WPF message boxes.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsHandler
    {
        /// <summary>
        /// Legacy-flow timer that periodically runs ValidateAndFetchGacsSettings.
        /// StartSettingsTimer creates it, and KillSettingsTimer stops it and sets it to null; both
        /// do so under _legacyTimerLock.
        /// </summary>
        private static Timer settingsTimer;
        /// <summary>
        /// Legacy-flow timer that runs UpdateGACSSettingsEndpointsForAllStores on each tick.
        /// StartDiscoveryTimer creates it, and KillDiscoveryTimer releases it; both do so under
        /// _legacyTimerLock.
        /// </summary>
        public static Timer discoveryTimer;
        /// <summary>
        /// Serializes the start and kill methods of both timers, so that checking, creating and
        /// disposing a timer field never interleaves between threads.
        /// </summary>
        private static readonly object _legacyTimerLock = new object();
        /// <summary>
        /// Source of store records read from the registry (GetStoreInfoForServiceRecordId) and of
        /// the client device id sent in request headers.
        /// </summary>
        private static readonly CWAHelper cwaHelper = new CWAHelper();
        /// <summary>
        /// Set by the first Register call that passes the feature check; later calls return early,
        /// so the handlers are not subscribed again.
        /// </summary>
        private static bool _isRegistered = false;
        /// <summary>
        /// The workspace's live store list, shared by reference from Register, so changes the owner
        /// makes to the collection are seen here. It is null until Register runs, which is why most
        /// lookups use the null-conditional operator.
        /// </summary>
        private static ObservableCollection<IProvider> providers;

        /// <summary>
        /// Returns false only when the allow type is "single" (in any case) and the list already
        /// holds another store whose ConfigURL differs from storeURL and whose ServiceRecordId does
        /// not contain "dummySRID". Example: type "Single", stores at URLs a and b, storeURL a:
        /// store b matches, so adding is refused. A "multiple" type, or a store list not yet
        /// registered, gives true.
        /// </summary>
        public static bool IsSingleStoreTypeStoreAdditionAllowed(string storeAdditionAllowType, string storeURL)
        {
            if (providers == null)
                return true;

            return !(string.Equals(storeAdditionAllowType, "single", StringComparison.OrdinalIgnoreCase) &&
                     providers.Where(provider => !string.Equals(provider.ConfigURL, storeURL, StringComparison.OrdinalIgnoreCase) &&
                                                 !provider.ServiceRecordId.Contains("dummySRID")).Count() > 0);
        }
        /// <summary>
        /// Register GACS for EventManager events.
        /// </summary>
        /// <param name="providerList">list of all stores present in Workspace
        /// </param>
        public static void Register(ObservableCollection<IProvider> providerList)
        {
            try
            {
                // Nothing is subscribed while the authenticated GACS feature is off. Because
                // _isRegistered stays false in that case, a later call made after the flag turns
                // on can still register.
                if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                    return;

                if (_isRegistered)
                    return;
                // The flag is set before any subscription. If a later step throws, the catch below
                // only logs, and later calls still return early without trying again.
                _isRegistered = true;

                // Each handler drops the sender and gets the raw EventArgs; the target method does
                // its own type test on it.
                Shared.EventManager.Register("AddAccountFlowFinished", (s, e) => FetchSettingsAfterStoreAddition(e));
                Shared.EventManager.Register("LoginFinished", (s, e) => FetchSettingsAfterLogin(e));
                // Exit and reset/uninstall stop only the settings timer. The discovery timer is
                // stopped only through StopLegacyPeriodicRefresh.
                Shared.EventManager.Register(new List<string> { "Exit", "ResetOrUninstall" }, (s, e) => KillSettingsTimer());
                Shared.EventManager.Register("StoreDeletion", (s, e) => DeleteConfigJsonFileAndLastUpdatedTime(e));
                // From here on, every service-record-id lookup in this class searches this same
                // collection.
                providers = providerList;

                // Initialize common GACS flow.
                AccountConfig.GACS.CommonFlow.GacsCommonFlow.Initialize(providerList);

                // Subscribe to backend-flip hooks.
                try
                {
                    // These hooks let the common flow act before and after GacsClientService
                    // switches backends. The inner catch keeps a wiring failure from skipping the
                    // enrollment step below.
                    GacsClientService.SetOnGacsBackendWillChange(AccountConfig.GACS.CommonFlow.GacsCommonFlow.OnBackendWillChange);
                    GacsClientService.SetOnGacsBackendChanged(AccountConfig.GACS.CommonFlow.GacsCommonFlow.OnBackendChanged);
                }
                catch (Exception ex)
                {
                    Tracer.GACS.Error($"Register: failed to wire GACS backend-flip hooks: {ex}.");
                }

                // Common backend: enroll stores and register observers off-thread so startup is not blocked.
                if (Config.IsCommonGacsLibraryFlowEnabled)
                {
                    // Task.Run is not awaited, so Register returns before enrollment finishes, and
                    // an exception thrown inside the task never reaches this method's catch.
                    Task.Run(() => AccountConfig.GACS.CommonFlow.GacsCommonFlow.EnrollAllStoresAndRegisterObservers());
                }

                Tracer.GACS.Trace("Gacs handler events bound successfully.");
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while registering Gacs handler events: {e}.");
            }
        }

        /// <summary>
        /// Force sync GACS settings and endpoints on the very first call which happens on CWA start.
        /// </summary>
        /// <param name="forceSync">
        /// Whether to force sync GACS settings and endpoints or not, default value is false.
        /// </param>
        public static void FetchSettingsAndStartTimers(bool forceSync = false)
        {
            try
            {
                // When the feature is off, no fetch happens and no timers are created.
                if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                    return;

                // In the common flow, enrollment runs here synchronously with a forced refresh,
                // unlike the background call in Register, and no legacy timers are started.
                if (Config.IsCommonGacsLibraryFlowEnabled)
                {
                    Tracer.GACS.Trace("FetchSettingsAndStartTimers: new common GACS library flow — running startup enroll/reconcile + force refresh instead of legacy timers.");
                    AccountConfig.GACS.CommonFlow.GacsCommonFlow.EnrollAllStoresAndRegisterObservers(forceRefresh: true);
                    return;
                }

                // Legacy order: validate the discovery file and fetch once now, then arm both
                // timers, so their first ticks come one full interval later.
                ValidateAndFetchGacsSettings(forceSync);
                StartSettingsTimer();
                StartDiscoveryTimer();
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while force syncing GACS V2 settings on CWA start: {e}.");
            }
        }

        /// <summary>
        /// Start discovery timer to update GACS discovery endpoints
        /// </summary>
        public static void StartDiscoveryTimer()
        {
            try
            {
                lock (_legacyTimerLock)
                {
                    // Checked inside the lock, so once the flow has flipped to common, no new
                    // legacy timer is created.
                    if (Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        return;
                    }

                    // A running timer is kept as it is, so a changed registry interval only takes
                    // effect after the timer is killed and started again.
                    if (discoveryTimer != null && discoveryTimer.Enabled)
                    {
                        return;
                    }

                    double interval = GacsRegistryUtility.GetGacsDiscoveryRefreshIntervalInMS();
                    // AutoReset keeps its default of true, so the timer fires on a thread-pool
                    // thread every interval until it is stopped.
                    discoveryTimer = new Timer(interval);
                    // The tick passes forceSync false, so UpdateGACSSettingsEndpointsForAllStores
                    // still compares the time since LastGacsDiscoveryRefreshTime with the interval
                    // and may skip the work.
                    discoveryTimer.Elapsed += (s, e) => UpdateGACSSettingsEndpointsForAllStores();
                    discoveryTimer.Start();

                    Tracer.GACS.Trace($"Discovery timer started with interval: {interval} ms.");
                }
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while creating discovery timer: {e}.");
            }
        }

        /// <summary>
        /// Update GACS Discovery Endpoints for a store
        /// </summary>
        /// <param name="provider">Workspace store</param>
        private static void UpdateGACSSettingsEndpoints(IProvider provider)
        {
            if (provider == null)
                return;

            // One new GUID serves as both the request trace id and the transaction id. Only the
            // on-prem gateway retry in PerformGacsDiscoveryForProvider gets a separate trace id.
            string id = Guid.NewGuid().ToString();
            string transactionId = id;

            GacsDiscoveryResult result = PerformGacsDiscoveryForProvider(provider, id, transactionId);

            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                $" Updating Global App Configuration Service Settings Endpoints for store with service record Id: {provider.ServiceRecordId}," +
                $"  publicEndpoint: {result.PublicEndpoint}, privateEndpoint: {result.PrivateEndpoint}");

            // Both endpoints are written unconditionally. A failed or policy-stopped discovery
            // returns empty strings, so this clears any endpoints the store held before.
            provider.SetPublicGACSSettingsEndpoint(result.PublicEndpoint);
            provider.SetPrivateGACSSettingsEndpoint(result.PrivateEndpoint);

            // The first store to return endpoints while no configured store is recorded becomes
            // the configured store. An SRID that is already recorded is never replaced here.
            if (string.IsNullOrWhiteSpace(GacsRegistryUtility.GetGACSConfiguredStoreSRID()) && result.HasEndpoints)
            {
                GacsRegistryUtility.SetGACSConfiguredStoreSRID(provider.ServiceRecordId);
                Tracer.GACS.Trace($"GACSConfiguredStore was empty, setting it to new store - {provider} with SRID - {provider.ServiceRecordId}");
            }

            // Stamped for each store as well as once after the full sweep, so the throttle also
            // sees a refresh that updated only one store.
            GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsDiscoveryRefreshTime");
        }

        /// <summary>
        /// Performs the core GACS discovery work for a single provider.
        /// </summary>
        /// <param name="provider">The store provider to perform discovery for.</param>
        /// <param name="id">Tracing id used when the discovery request is emitted.</param>
        /// <param name="transactionId">Transaction id used while saving discovery response file.</param>
        /// <returns>A result object containing discovery endpoints and whether endpoints are available.</returns>
        private static GacsDiscoveryResult PerformGacsDiscoveryForProvider(IProvider provider, string id, string transactionId)
        {
            // A missing provider or ConfigURL yields a result with HasEndpoints false and empty
            // endpoints, so callers can apply it without null checks.
            if (provider == null || provider.ConfigURL == null)
            {
                Tracer.GACS.Error($"No discovery URL available for store with service record Id: {provider?.ServiceRecordId}.");
                return new GacsDiscoveryResult();
            }

            // The direct ConfigURL attempt goes first, and its result is returned as soon as it
            // holds at least one endpoint.
            GacsDiscoveryResult result = TryDiscoveryForProvider(provider, id, transactionId, useDirectUrl: true);
            if (result.HasEndpoints)
            {
                return result;
            }

            // For on-prem stores, retry with a new ID through the gateway URL.
            if (AuthHelper.IsOnPremStore(provider))
            {
                // The fallback runs only for on-prem stores. The second request gets a fresh trace
                // id but keeps the same transactionId. Whatever the gateway attempt returns, even
                // an empty result, replaces the first result.
                string id2 = Guid.NewGuid().ToString();
                result = TryDiscoveryForProvider(provider, id2, transactionId, useDirectUrl: false);
            }

            return result;
        }

        /// <summary>
        /// One attempt at performing GACS discovery for a single provider.
        /// </summary>
        /// <param name="provider">The store provider to perform discovery for.</param>
        /// <param name="id">Tracing id for this discovery request.</param>
        /// <param name="transactionId">Transaction id used while saving discovery response file.</param>
        /// <param name="useDirectUrl">When true use provider.ConfigURL directly; when false resolve the gateway URL first.</param>
        private static GacsDiscoveryResult TryDiscoveryForProvider(IProvider provider, string id, string transactionId, bool useDirectUrl)
        {
            // Starts empty with HasEndpoints false; every early return and the catch hand back
            // this empty result.
            GacsDiscoveryResult result = new GacsDiscoveryResult();
            try
            {
                string discoveryUrl;
                string urlForDiscovery;

                if (useDirectUrl)
                {
                    discoveryUrl = provider.ConfigURL;
                    urlForDiscovery = provider.ConfigURL;
                }
                else
                {
                    StringBuilder urlBuilder = new StringBuilder(260);
                    // Fills urlBuilder with the store's current gateway URL. An empty buffer means
                    // no gateway is known, and the attempt ends.
                    AppReceiver.GetCurrentGatewayforStore(provider.ConfigURL, urlBuilder);
                    if (string.IsNullOrEmpty(urlBuilder?.ToString()))
                    {
                        Tracer.GACS.Error($"Could not retrieve gateway URL for store with service record Id: {provider.ServiceRecordId}.");
                        return result;
                    }

                    Uri uri = new Uri(urlBuilder.ToString());
                    // Discovery is requested at the gateway's origin only (scheme, host and port),
                    // while the full gateway URL is kept as the key for the saved response file.
                    // Uri.Port supplies the scheme's default when none is written, so an https
                    // gateway with no explicit port gets ":443".
                    discoveryUrl = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
                    urlForDiscovery = urlBuilder.ToString();
                }

                if (string.IsNullOrWhiteSpace(discoveryUrl))
                {
                    Tracer.GACS.Error($"Discovery URL is null or empty for store with service record Id: {provider.ServiceRecordId}.");
                    return result;
                }

                // Calls the discovery service through AccountConfigController. A null response
                // ends the attempt before any file is written.
                PerformGACSDiscoveryResponse gacsDiscoveryResponse = AccountConfigController.GetInstance().PerformGACSDiscovery(id, discoveryUrl, transactionId);
                if (gacsDiscoveryResponse == null)
                {
                    Tracer.GACS.Error($"Gacs discovery response is null for store with service record Id: {provider.ServiceRecordId}.");
                    return result;
                }

                // The signed response is saved before settings availability is checked, so the
                // discovery file is refreshed even for stores without settings.
                // ValidateAndFetchGacsSettings and ConsiderGacsEndpointsFromDiscoveryFile later
                // read and re-verify this file.
                WriteGacsDiscoveryResponse(new GacsDiscoveryModel
                {
                    Address = urlForDiscovery,
                    Signature = gacsDiscoveryResponse.Signature,
                    RawDiscoveryResponse = gacsDiscoveryResponse.RawDiscoveryResponse
                }, urlForDiscovery);

                // Only the first store entry flagged isSelected drives the policy. Null StoreUrls,
                // or no selected entry, leaves preferredStore null.
                var preferredStore = gacsDiscoveryResponse.StoreUrls?.FirstOrDefault(store => store.isSelected);
                // The allow type is recorded before the availability check, so it is updated even
                // when settings are unavailable.
                SetStoreAdditionAllowType(provider, preferredStore);

                // Endpoints are taken only when the selected entry reports settingsAvailable (in
                // any case); otherwise the empty result is returned.
                if (string.Equals(preferredStore?.settingsAvailability, "settingsAvailable", StringComparison.OrdinalIgnoreCase))
                {
                    // When the policy check disables this store, discovery stops with an empty
                    // result, and the caller then clears the store's endpoints.
                    if (HandleStorePolicyEnforcement(preferredStore, provider, id))
                    {
                        return result;
                    }

                    result.PublicEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(gacsDiscoveryResponse?.GacsSettingsEndpoints?.publicEndPoint?.url);
                    result.PrivateEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(gacsDiscoveryResponse?.GacsSettingsEndpoints?.privateEndPoint?.url);
                    // Each raw URL passes through ConfigUtils.GetWorkspaceGacsSettingsEndPoint.
                    // One non-blank endpoint of either kind is enough for HasEndpoints.
                    result.HasEndpoints = !string.IsNullOrWhiteSpace(result.PublicEndpoint) || !string.IsNullOrWhiteSpace(result.PrivateEndpoint);
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while performing GACS discovery for store with service record Id: {provider.ServiceRecordId}", ex);
            }

            return result;
        }

        /// <summary>
        /// Persist store-addition mode (single/multiple) discovered from GACS.
        /// </summary>
        private static void SetStoreAdditionAllowType(IProvider provider, AddressDiscoveredStore preferredStore)
        {
            // With no selected store entry, the store is treated as "multiple". With an entry, its
            // gacsStoreAllowType is stored as it is, even when null.
            if (preferredStore != null)
            {
                provider.SetStoreAdditionAllowType(preferredStore?.gacsStoreAllowType);
            }
            else
            {
                provider.SetStoreAdditionAllowType("multiple");
            }
        }

        /// <summary>
        /// Enforces policy for single-store mode and re-enables stores when policy allows multiple.
        /// Returns true when discovery must stop immediately.
        /// </summary>
        private static bool HandleStorePolicyEnforcement(AddressDiscoveredStore preferredStore, IProvider provider, string id)
        {
            // These comparisons are exact and case-sensitive, unlike those in
            // IsSingleStoreTypeStoreAdditionAllowed. With "single" and more than one store in the
            // list, this store is disabled; with only one store, nothing happens and false is
            // returned.
            if (preferredStore?.gacsStoreAllowType == "single")
            {
                // A null list compares as false here, so no store is disabled before Register has
                // run.
                if (providers?.Count > 1)
                {
                    // MessageBox.Show is modal and blocks the calling thread, which may be a
                    // discovery timer thread, until the user dismisses it. The store is disabled
                    // only after that.
                    MessageBox.Show(Dazzle.Resources.CommonResource.StoreDisabledDueToGACS, BrandingHelper.BrandingHelper.BrandName, MessageBoxButton.OK, MessageBoxImage.Error);
                    AccountConfigController.GetInstance().DisableStoreByGACS(id, provider.ServiceRecordId, preferredStore?.gacsStoreAllowType);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"As per your system administrator configured policy, one or more of your stores have been disabled.");
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Found a store with allow store addition configuration as single when multiple stores are present, disabling the store.");
                    // Returning true makes TryDiscoveryForProvider skip setting endpoints for the
                    // store that was just disabled.
                    return true;
                }
            }

            // A store disabled earlier by this policy is enabled again once its selected entry
            // reports "multiple". Returning false lets discovery go on to set endpoints.
            if (preferredStore?.gacsStoreAllowType == "multiple" && provider.GetDisabledByGACS())
            {
                AccountConfigController.GetInstance().EnableStoreByGACS(id, provider.ServiceRecordId, preferredStore?.gacsStoreAllowType);
            }

            return false;
        }

        /// <summary>
        /// Update GACS Settings Endpoints for all stores
        /// </summary>
        public static void UpdateGACSSettingsEndpointsForAllStores(bool forceSync = false)
        {
            try
            {
                if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                    return;

                // The common flow replaces the whole sweep with a due-based settings sync, so
                // forceSync has no effect there.
                if (Config.IsCommonGacsLibraryFlowEnabled)
                {
                    Tracer.GACS.Trace("UpdateGACSSettingsEndpointsForAllStores: new common GACS library flow — refresh-due sweep of enrolled GACS stores.");
                    AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.SyncGacsEnrolledStoresSettingsIfDue();
                    return;
                }

                DateTime now = DateTime.Now;
                DateTime lastGacsDiscoveryRefreshTime = GacsRegistryUtility.GetLastUpdatedTime("LastGacsDiscoveryRefreshTime");
                double discoveryRefreshInterval = GacsRegistryUtility.GetGacsDiscoveryRefreshIntervalInMS();
                // Throttle example: with an interval of 3,600,000 ms and a last refresh 40 minutes
                // ago, elapsedTime is 2,400,000 ms, below the interval, so a call without force
                // returns with no discovery.
                double elapsedTime = (now - lastGacsDiscoveryRefreshTime).TotalMilliseconds;
                Tracer.GACS.Trace($"Force sync Gacs discovery endpoints: {forceSync}, current time: {now}, last GACS discovery refresh time: {lastGacsDiscoveryRefreshTime}, elapsed time: {elapsedTime / 1000} seconds.");
                if (!forceSync && elapsedTime < discoveryRefreshInterval)
                {
                    Tracer.GACS.Trace($"Avoid doing GACS discovery refresh now as elapsed time is less than periodic discovery refresh time.");
                    return;
                }

                var gacsStoreSRID = GacsRegistryUtility.GetGACSConfiguredStoreSRID();
                // The configured store is looked up first and refreshed before any other, so its
                // endpoints are current before the remaining stores are processed.
                var gacsStore = providers?.FirstOrDefault(p => p.ServiceRecordId == gacsStoreSRID);

                Tracer.GACS.Trace($"GACS Configured store srId: {gacsStore?.ServiceRecordId} for fetching GACS discovery end points.");
                if (gacsStore != null)
                {
                    UpdateGACSSettingsEndpoints(gacsStore);
                }

                // Call UpdateGACSSettingsEndpoints method for other stores.
                foreach (var provider in providers)
                {
                    // Every other store is refreshed in list order. Comparing against the SRID
                    // read before the loop keeps the configured store from being processed twice.
                    if (provider?.ServiceRecordId != gacsStoreSRID)
                    {
                        UpdateGACSSettingsEndpoints(provider);
                    }
                }
                // Stamped again after all stores, so the next throttled call measures from the end
                // of the sweep.
                GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsDiscoveryRefreshTime");
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while fetching GACS settings endpoints for all stores: {e}.");
            }
        }

        /// <summary>
        /// Fetch GACS settings endpoints and settings after store addition.
        /// </summary>
        /// <param name="e">
        /// AddAccountFlowFinished event arguments which contains service record id of the added store.
        /// </param>
        private static void FetchSettingsAfterStoreAddition(EventArgs e)
        {
            try
            {
                Tracer.GACS.Trace("Store is added, fetch gacs settings now.");
                // One GUID is the transaction id for the whole add handling; the discovery below
                // uses its own new trace id.
                string id = Guid.NewGuid().ToString();
                string transactionId = id;

                // Event arguments of any other type are ignored without logging.
                if (e is AddAccountFlowFinishedEventArgs eventArgs)
                {
                    var gacsConfiguredSRID = GacsRegistryUtility.GetGACSConfiguredStoreSRID();
                    var isGACSConfiguredSRIDPresent = providers?.FirstOrDefault(provider => string.Equals(provider.ServiceRecordId, gacsConfiguredSRID, StringComparison.OrdinalIgnoreCase));
                    Tracer.GACS.Trace($"Value of gacsConfiguredSRID: {gacsConfiguredSRID} and isGACSConfiguredSRIDPresent: {isGACSConfiguredSRIDPresent}");

                    // Runs only when no configured SRID is recorded, or when the recorded store is
                    // no longer in the list, so the added store can take its place.
                    if (gacsConfiguredSRID == null || isGACSConfiguredSRIDPresent == null)
                    {
                        var provider = providers?.FirstOrDefault(p => string.Equals(p.ServiceRecordId, eventArgs.serviceRecordId, StringComparison.OrdinalIgnoreCase));
                        // In the common flow this block does nothing; the configured store is
                        // settled by the reconcile call further down.
                        if (provider != null && !Config.IsCommonGacsLibraryFlowEnabled)
                        {
                            // Legacy flow: perform discovery if no endpoints are known yet
                            // and persist the added store as the configured store SRID.
                            string publicEndpoint = provider.GetPublicGACSSettingsEndpoint();
                            string privateEndpoint = provider.GetPrivateGACSSettingsEndpoint();
                            Tracer.GACS.Trace($"Public GACS settings endpoint: {publicEndpoint}, private GACS settings endpoint: {privateEndpoint}");
                            // Discovery runs here only for on-prem stores that have no endpoints
                            // yet; stores that already hold endpoints reuse them.
                            if (string.IsNullOrWhiteSpace(publicEndpoint) && string.IsNullOrWhiteSpace(privateEndpoint)
                                && AuthHelper.IsOnPremStore(provider))
                            {
                                GacsDiscoveryResult discoveryResult = PerformGacsDiscoveryForProvider(provider, Guid.NewGuid().ToString(), transactionId);
                                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                    $" Performing Global App Configuration Service Discovery after adding store in Workspace App (service record Id: {eventArgs.serviceRecordId}), " +
                                    $" publicEndpoint: {discoveryResult.PublicEndpoint}, privateEndpoint: {discoveryResult.PrivateEndpoint}");
                                provider.SetPublicGACSSettingsEndpoint(discoveryResult.PublicEndpoint);
                                provider.SetPrivateGACSSettingsEndpoint(discoveryResult.PrivateEndpoint);
                                publicEndpoint = discoveryResult.PublicEndpoint;
                                privateEndpoint = discoveryResult.PrivateEndpoint;
                            }

                            if (!string.IsNullOrWhiteSpace(publicEndpoint) || !string.IsNullOrWhiteSpace(privateEndpoint))
                            {
                                // The added store becomes the configured store only when it ends
                                // up with at least one endpoint; otherwise the recorded SRID is
                                // left as it was.
                                GacsRegistryUtility.SetGACSConfiguredStoreSRID(eventArgs.serviceRecordId);
                            }
                        }
                    }

                    // Read after the block above, so it reflects an SRID just written for the
                    // added store.
                    var gacsStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Fetch GACS settings after adding store (service record Id: {eventArgs.serviceRecordId}), " +
                        $"gacs default store srId: {gacsStoreInfo?.serviceRecordId}.");

                    // Common GACS flow takes ownership of settings fetch once the feature flag is on.
                    if (Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        // Pre-mark before async GACS enroll / consume so reconcile does not treat the store as an orphan.
                        int gacsBackendGen = GacsClientService.BackendGeneration;
                        // The add-in-flight mark, tagged with the backend generation read just
                        // before, is set before any enrollment so that a concurrent reconcile
                        // leaves this store alone. The finally below clears it even when a step
                        // throws.
                        GacsHandleRegistry.MarkAddInFlight(eventArgs.serviceRecordId, gacsBackendGen);
                        try
                        {
                            var provider = providers?.FirstOrDefault(p => string.Equals(p.ServiceRecordId, eventArgs.serviceRecordId, StringComparison.OrdinalIgnoreCase));
                            StoreInfo newStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(eventArgs.serviceRecordId);

                            // Use the client handle from the event, or reconcile one for this store.
                            string clientHandleToUse = eventArgs.gacsClientHandle;
                            if (string.IsNullOrWhiteSpace(clientHandleToUse) && provider != null)
                            {
                                // When the event carried no client handle, one is reconciled from
                                // the provider; with no provider, the handle stays blank.
                                clientHandleToUse = GacsHandleRegistry.ReconcileAndGetHandleString(provider);
                            }

                            // GacsCommonDecisions chooses between fetching the public document
                            // with the handle, enrolling the store, or skipping. The choice
                            // depends on the handle and on whether the provider and its store
                            // record exist.
                            switch (AccountConfig.GACS.CommonFlow.GacsCommonDecisions.DecideStoreAddAction(
                                clientHandleToUse, addedProviderExists: provider != null, addedStoreHasServiceRecordId: !string.IsNullOrWhiteSpace(newStoreInfo?.serviceRecordId)))
                            {
                                case AccountConfig.GACS.CommonFlow.StoreAddAction.FetchPublicDocument:
                                    Tracer.GACS.Trace($"Using new GACS AsyncFetchPublicDocument API with clientHandle: {clientHandleToUse} for srId ({eventArgs.serviceRecordId}).");
                                    AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.TryFetchPublicDocumentWithGacsClient(
                                        clientHandleToUse, newStoreInfo, provider);
                                    break;
                                case AccountConfig.GACS.CommonFlow.StoreAddAction.Enroll:
                                    AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.EnrollStoreAndRegisterObserver(provider);
                                    break;
                                default:
                                    Tracer.GACS.Trace($"Store with srId ({eventArgs.serviceRecordId}) has no provider/store info; skipping GACS add handling.");
                                    break;
                            }

                            // Reconcile runs after every decision, the skip case included, so the
                            // configured store is re-evaluated with the new store present.
                            AccountConfig.GACS.CommonFlow.GacsCommonFlow.ReconcileConfiguredStore();
                        }
                        finally
                        {
                            GacsHandleRegistry.ClearAddInFlight(eventArgs.serviceRecordId);
                        }
                    }
                    else if (eventArgs.serviceRecordId.Equals(gacsStoreInfo?.serviceRecordId, StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.GACS.Trace("Using legacy GACS settings fetch method.");
                        FetchSettingsUsingLegacyMethod(gacsStoreInfo, transactionId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while fetching Global App Configuration Service settings after store addition", ex);
            }
        }

        /// <summary>
        /// Fetch gacs endpoints from discovery json file if not set already.
        /// </summary>
        /// <param name="gacsStoreInfo">Store which has been configured for Global App Configuration Service integration</param>
        /// <returns>Whether gacs endpoints are fetched from discovery json file or not</returns>
        private static bool ConsiderGacsEndpointsFromDiscoveryFile(StoreInfo gacsStoreInfo)
        {
            // On success, fills gacsStoreInfo's PublicGACSEndpoint and PrivateGACSEndpoint from
            // the first saved discovery file that verifies, and returns true. Both request-json
            // builders rely on this side effect.
            bool gacsEndpointsFetchedFromDiscoveryJsonFile = false;
            try
            {
                var provider = providers?.FirstOrDefault(p => p.ServiceRecordId == gacsStoreInfo.serviceRecordId);
                if (provider == null)
                {
                    Tracer.GACS.Trace($"Store with srId ({gacsStoreInfo.serviceRecordId}) does not exist or is not GACS configured.");
                    return gacsEndpointsFetchedFromDiscoveryJsonFile;
                }

                // Get all possible discovery file paths
                string[] urlsToTry = new[] { provider.ConfigURL, GetGatewayUrl(provider.ConfigURL) };

                foreach (var urlToTry in urlsToTry)
                {
                    if (string.IsNullOrWhiteSpace(urlToTry))
                        continue;

                    List<string> possibleFilePaths = GetAllPossibleDiscoveryFilePaths(urlToTry, provider.StoreName);

                    foreach (var possibleFilePath in possibleFilePaths)
                    {
                        // Missing files are expected, since usually only one naming pattern exists
                        // on disk; the search simply moves to the next candidate.
                        if (string.IsNullOrWhiteSpace(possibleFilePath) || !File.Exists(possibleFilePath))
                        {
                            Tracer.GACS.Trace($"Discovery json file not found at path: {possibleFilePath}.");
                            continue;
                        }

                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                            $"Found discovery file at: {possibleFilePath}");

                        // Process the discovery file
                        if (ProcessDiscoveryFile(possibleFilePath, gacsStoreInfo))
                        {
                            gacsEndpointsFetchedFromDiscoveryJsonFile = true;
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while reading GACS endpoints from discovery json file: {e}.");
            }

            return gacsEndpointsFetchedFromDiscoveryJsonFile;
        }

        /// <summary>
        /// Get all possible file paths that could contain the discovery file for a given URL.
        /// Handles known patterns: simple host-only and path-based URLs.
        /// </summary>
        private static List<string> GetAllPossibleDiscoveryFilePaths(string url, string storeName)
        {
            // Builds at most two candidate paths, in a fixed order. First comes the name
            // ExtractFileNameFromUrl derives; then, for simple URLs, host-storeName. For host H,
            // no path beyond "/", no query and store S, the list is H.json then H-S.json. A URL
            // whose path holds /Obrotro/Store1/ yields only H-Store1.json.
            var possiblePaths = new List<string>();

            try
            {
                if (string.IsNullOrWhiteSpace(url))
                    return possiblePaths;

                // Step 1: Try original URL-based generation
                string originalPath = GetGacsDiscoveryJsonFilePath(url, storeName);
                if (!string.IsNullOrWhiteSpace(originalPath))
                {
                    possiblePaths.Add(originalPath);
                }

                // Step 2: Try host-storename pattern for simple URLs (no /Obrotro/ path, no query string)
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !string.IsNullOrWhiteSpace(storeName))
                {
                    string host = uri.Host;
                    string path = uri.AbsolutePath;
                    string query = uri.Query;

                    // Simple URL pattern: no /Obrotro/ path and no query string
                    bool isSimpleUrl = (string.IsNullOrWhiteSpace(path) || !path.Contains("/Obrotro/", StringComparison.OrdinalIgnoreCase))
                                       && (string.IsNullOrWhiteSpace(query) || !query.StartsWith("?", StringComparison.Ordinal));

                    if (isSimpleUrl)
                    {
                        string simplePattern = GetFullyQualifiedPath($"{host}-{storeName}");
                        // Contains prevents a duplicate when both patterns produce the same path.
                        if (!string.IsNullOrWhiteSpace(simplePattern) && !possiblePaths.Contains(simplePattern))
                        {
                            possiblePaths.Add(simplePattern);
                        }
                    }
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"Generated {possiblePaths.Count} possible file paths for URL: {url}");
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error generating possible file paths for URL {url}: {ex}");
            }

            return possiblePaths;
        }

        /// <summary>
        /// Process a discovery file and update GACS settings
        /// </summary>
        private static bool ProcessDiscoveryFile(string discoveryFilePath, StoreInfo gacsStoreInfo)
        {
            // Checks run in a fixed order, and the first failure returns false. The order is:
            // valid JSON, non-blank Signature, non-blank RawDiscoveryResponse, a valid signature
            // over the raw response, then a parsable endpoint list.
            try
            {
                string fileContent = File.ReadAllText(discoveryFilePath);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Discovery file contents: {fileContent}");

                GacsDiscoveryModel gacsDiscoveryModel = JsonConvert.DeserializeObject<GacsDiscoveryModel>(fileContent);
                if (gacsDiscoveryModel == null)
                {
                    Tracer.GACS.Error($"Discovery file content is not a valid json: {fileContent}.");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.Signature))
                {
                    Tracer.GACS.Error($"Signature not found in discovery json: {fileContent}.");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.RawDiscoveryResponse))
                {
                    Tracer.GACS.Error($"Raw discovery response not found in discovery json: {fileContent}.");
                    return false;
                }

                // Check signature
                AccountConfigCallbackResponse accountConfigCallbackResponse = AccountConfigCommon.ValidateCertChainAndPayload(JsonConvert.SerializeObject(new ValidateCertChainAndPayloadParams
                {
                    signature = gacsDiscoveryModel.Signature,
                    payload = gacsDiscoveryModel.RawDiscoveryResponse
                }));

                if (!accountConfigCallbackResponse.payload.isValid)
                {
                    Tracer.GACS.Error($"Signature validation failed for discovery json contents: {fileContent}.");
                    return false;
                }

                // Update gacs settings endpoints
                DiscoveryResponseModel gacsSettingsEndpoints = JsonConvert.DeserializeObject<DiscoveryResponseModel>(gacsDiscoveryModel.RawDiscoveryResponse);
                if (gacsSettingsEndpoints == null)
                {
                    Tracer.GACS.Error($"Gacs setting endpoints content is not a valid json: {fileContent}.");
                    return false;
                }

                // Endpoints are chosen by Name, "public" or "private" in any case; the first match
                // of each is used.
                string publicGACSEndpoint = gacsSettingsEndpoints.Workspace?.GacsSettingsEndpointsList?.FirstOrDefault(gsel => "public".Equals(gsel?.Name, StringComparison.OrdinalIgnoreCase))?.Url;
                string privateGACSEndpoint = gacsSettingsEndpoints.Workspace?.GacsSettingsEndpointsList?.FirstOrDefault(gsel => "private".Equals(gsel?.Name, StringComparison.OrdinalIgnoreCase))?.Url;

                bool hasValidEndpoints = false;
                // Unlike GetGacsDiscoveryStatus, which needs a public endpoint, one non-blank
                // endpoint of either kind is enough here. Each one is normalized by
                // ConfigUtils.GetWorkspaceGacsSettingsEndPoint before it is stored on
                // gacsStoreInfo.
                if (!string.IsNullOrWhiteSpace(publicGACSEndpoint))
                {
                    gacsStoreInfo.PublicGACSEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(publicGACSEndpoint);
                    Tracer.GACS.Trace($"Gacs public endpoint from discovery file: {gacsStoreInfo.PublicGACSEndpoint}.");
                    hasValidEndpoints = true;
                }

                if (!string.IsNullOrWhiteSpace(privateGACSEndpoint))
                {
                    gacsStoreInfo.PrivateGACSEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(privateGACSEndpoint);
                    Tracer.GACS.Trace($"Gacs private endpoint from discovery file: {gacsStoreInfo.PrivateGACSEndpoint}.");
                    hasValidEndpoints = true;
                }

                return hasValidEndpoints;
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error processing discovery file {discoveryFilePath}: {ex}");
                return false;
            }
        }

        /// <summary>
        /// After login, we fetch GACS settings to check whether we need fetch settings using pre auth or post auth flow.
        /// </summary>
        /// <param name="e">
        /// LoginFinished event arguments which contains service record id of store to which login has been successful.
        /// </param>
        private static void FetchSettingsAfterLogin(EventArgs e)
        {
            try
            {
                Tracer.GACS.Trace("Login is successful, fetch gacs settings now.");
                string id = Guid.NewGuid().ToString();
                string transactionId = id;
                if (e is LoginFinishedEventArgs loginFinishedEventArgs)
                {
                    // Common flow: the store that was logged in to is refreshed, whichever store
                    // it is, and the legacy code below is never reached.
                    if (Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        string loggedInSrId = loginFinishedEventArgs.loginInfo?.serviceRecordId;
                        var provider = string.IsNullOrWhiteSpace(loggedInSrId)
                            ? null
                            : providers?.FirstOrDefault(p => string.Equals(p.ServiceRecordId, loggedInSrId, StringComparison.OrdinalIgnoreCase));

                        if (provider != null)
                        {
                            // Common GACS flow owns post-login settings refresh.
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                $"FetchSettingsAfterLogin: finalizing GACS configuration for logged-in store srId ({loggedInSrId}).");
                            AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.RefreshConfigurationAfterLogin(provider);
                            // The fetch time is stamped only when a matching provider was
                            // refreshed.
                            GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsSettingsFetchTime");
                        }
                        else
                        {
                            Tracer.GACS.Trace($"FetchSettingsAfterLogin: no provider found for logged-in srId ({loggedInSrId}); skipping post-login GACS refresh.");
                        }
                        return;
                    }

                    // Legacy flow continues below: check auth flag for configured GACS store, fetch.

                    var gacsStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
                    // Legacy flow: without a recorded configured store, there is nothing to fetch
                    // after login.
                    if (gacsStoreInfo == null)
                    {
                        Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Store with Global App Configuration Service settings is not found.", null);
                        return;
                    }

                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $" Fetch Global App Configuration Service settings after login to Store in Workspace (srId: {loginFinishedEventArgs.loginInfo.serviceRecordId}), " +
                        $"gacs store srId: {gacsStoreInfo?.serviceRecordId}, requireClientAuth: {gacsStoreInfo.requiresClientAuthentication}.");

                    // A forced fetch happens only when the login was to the configured store and
                    // that store's requiresClientAuthentication is "True" in any case. Logging in
                    // to any other store triggers nothing.
                    if (loginFinishedEventArgs.loginInfo.serviceRecordId.Equals(gacsStoreInfo.serviceRecordId, StringComparison.OrdinalIgnoreCase)
                    && bool.TrueString.Equals(gacsStoreInfo.requiresClientAuthentication, StringComparison.OrdinalIgnoreCase))
                    {

                        // Goes through ValidateAndFetchGacsSettings, so a bad or missing discovery
                        // file is dealt with before the forced FetchSettings runs.
                        ValidateAndFetchGacsSettings(true);
                        GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsSettingsFetchTime");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while fetching Global App Configuration Service settings after login to Store", ex);
            }
        }

        /// <summary>
        /// Fetch GACS settings periodically
        /// </summary>
        /// <param name="forceSync">Whether to force sync GACS settings or not, default value is false.</param>
        public static void FetchSettings(bool forceSync = false)
        {
            try
            {
                if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                    return;

                string transactionId = Guid.NewGuid().ToString();
                DateTime now = DateTime.Now;
                DateTime lastGacsSettingsFetchTime = GacsRegistryUtility.GetLastUpdatedTime("LastGacsSettingsFetchTime");
                double settingsFetchInterval = GacsRegistryUtility.GetGacsSettingsFetchIntervalInMS();
                double elapsedTime = (now - lastGacsSettingsFetchTime).TotalMilliseconds;
                Tracer.GACS.Trace($"Force sync Gacs settings: {forceSync}, current time: {now}, last GACS settings fetch time: {lastGacsSettingsFetchTime}, elapsed time: {elapsedTime / 1000} seconds.");
                // Throttle example: with a fetch interval of 28,800,000 ms and a last fetch two
                // hours ago, elapsedTime is 7,200,000 ms, so a call without force returns here.
                if (!forceSync && elapsedTime < settingsFetchInterval)
                {
                    Tracer.GACS.Trace($"Avoid fetching GACS settings now as elapsed time is less than periodic fetch time.");
                    return;
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $" Force syncing Global App Configuration Service settings: {forceSync}, current time: {now}, " +
                    $"last app config service settings fetch time: {lastGacsSettingsFetchTime}, elapsed time: {elapsedTime / 1000} seconds.");

                var gacsStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
                if (gacsStoreInfo == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"No Store with Global App Configuration Service settings found", null);
                    return;
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $" Fetching Global App Configuration Service settings for the store srId: {gacsStoreInfo.serviceRecordId}, configUrl: {gacsStoreInfo.configUrl} and login required: {gacsStoreInfo.requiresClientAuthentication}");
                // A store record with no service record id ends the fetch without stamping the
                // fetch time.
                if (gacsStoreInfo.serviceRecordId == null)
                {
                    return;
                }

                // The flag is captured before the fetch so that a change caused by the fetch can
                // be detected; null becomes empty so the comparison below cannot throw.
                string requireClientAuthenticationFlag = gacsStoreInfo.requiresClientAuthentication ?? string.Empty;
                FetchSettingsBasedOnRequireAuthFlag(gacsStoreInfo, transactionId);

                // Check authentication flag again, if no account was added earlier, user may have added some accounts after the above fetch call was made.
                gacsStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
                if (gacsStoreInfo == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Global App Configuration Service settings not configured for any store", null);
                    return;
                }

                // If the flag changed, for example from empty before the first fetch to "True"
                // after it, the store is fetched again so the branch matching the new flag also
                // runs. Both passes share one transaction id.
                string newRequireClientAuthenticationFlag = gacsStoreInfo.requiresClientAuthentication ?? string.Empty;
                if (!requireClientAuthenticationFlag.Equals(newRequireClientAuthenticationFlag, StringComparison.OrdinalIgnoreCase))
                {
                    FetchSettingsBasedOnRequireAuthFlag(gacsStoreInfo, transactionId);
                }

                // Stamped only after both passes; Config.ReInitAppConfigFlags then runs once the
                // new settings are in place.
                GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsSettingsFetchTime");

                Config.ReInitAppConfigFlags();
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while fetching Global App Configuration Service settings", e);
            }
        }

        /// <summary>
        /// Fetch GACS settings based on whether client authentication is required or not.
        /// </summary>
        /// <param name="gacsStoreInfo">Store which has been configured for Global App Configuration Service integration</param>
        private static void FetchSettingsBasedOnRequireAuthFlag(StoreInfo gacsStoreInfo, string transactionId)
        {
            try
            {
                // This branch is chosen by GacsClientService's own flag, not Config's, and it
                // ignores gacsStoreInfo. The default client handle syncs the latest documents
                // asynchronously, and the callback only logs, so this method returns before the
                // sync completes.
                if (GacsClientService.IsCommonGacsLibraryFlowEnabled)
                {
                    Tracer.GACS.Trace($"Fetching GACS settings using common GACS library flow.");
                    IGacsClientHandleCLI clientHandle = GacsClientService.SharedService().GetOrCreateDefaultHandle();
                    GacsClientService.SharedService().AsyncSyncDocuments(clientHandle, GacsDocumentsSyncTypeCLI.LATEST, (GacsSyncDocumentsResultCLI result) =>
                    {
                        if (result.IsSuccess)
                        {
                            Tracer.GACS.Trace($"Successfully fetched GACS settings using common GACS library flow.");
                        }
                        else
                        {
                            Tracer.GACS.Error($"Failed to fetch GACS settings using common GACS library flow. Error code: {result.Error?.Code}, Error message: {result.Error?.ToJson()}");
                        }
                    });
                }
                else if (bool.TrueString.Equals(gacsStoreInfo.requiresClientAuthentication, StringComparison.OrdinalIgnoreCase))
                {
                    FetchV2PostAuthSettings(gacsStoreInfo, transactionId);
                }
                else
                {
                    FetchV2PreAuthSettings(gacsStoreInfo, transactionId);
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occured while fetching Global App Configuration Service settings based on Client Authentication", e);
            }
        }

        /// <summary>
        /// Gets gateway url for the provided storefront or NetScaler Gateway url
        /// </summary>
        /// <param name="configUrl">StoreFront url or NetScaler Gateway Url</param>
        /// <returns>Gateway url</returns>
        internal static string GetGatewayUrl(string configUrl)
        {
            try
            {
                // AppReceiver.GetCurrentGatewayforStore writes the gateway URL into the builder.
                // When it writes nothing, an empty string is returned; null is returned only when
                // the call throws. Callers treat both as having no gateway.
                StringBuilder urlBuilder = new StringBuilder(260);
                AppReceiver.GetCurrentGatewayforStore(configUrl, urlBuilder);
                string gacsUrl = urlBuilder.ToString();

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Gateway URL for configUrl {configUrl}: {gacsUrl}");
                return gacsUrl;
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while getting gateway URL for configUrl {configUrl}", e);
                return null;
            }
        }

        /// <summary>
        /// Fetch gacs settings using v2 post auth flow
        /// </summary>
        /// <param name="gacsStoreInfo">Store which has been configured for Global App Configuration Service integration</param>
        private static void FetchV2PostAuthSettings(StoreInfo gacsStoreInfo, string transactionId)
        {
            try
            {
                // The user SID comes from the provider matching cwaHelper.GetGacsStoreInfo(),
                // looked up separately from gacsStoreInfo. It is empty when no provider, user info
                // or SID is found.
                string userSid = providers.FirstOrDefault(p => p.ServiceRecordId == cwaHelper.GetGacsStoreInfo()?.serviceRecordId)?.GetUserInfo(false)?.UserSID ?? string.Empty;
                LoginInfo loginInfo = new LoginInfo
                {
                    configUrl = gacsStoreInfo.configUrl,
                    authDomain = gacsStoreInfo.authDomain,
                    privateGacsEndPoint = gacsStoreInfo.PrivateGACSEndpoint,
                    userSid = userSid,
                    serviceRecordId = gacsStoreInfo.serviceRecordId
                };

                bool isCloudStore = bool.TrueString.Equals(gacsStoreInfo.cloudAccount, StringComparison.OrdinalIgnoreCase);
                Tracer.GACS.Trace($"Is cloud store ({new Uri(gacsStoreInfo.configUrl).Host}): {isCloudStore}.");

                // Cloud and on-prem stores get the secondary token from different AuthHelper
                // calls; the on-prem call receives false as its last argument.
                string secondaryToken = isCloudStore
                    ? AuthHelper.GetSecondaryTokenForCloud(providers, loginInfo, transactionId)
                    : AuthHelper.GetSecondaryTokenForOnPremUsingGacsEndpoint(providers, loginInfo, transactionId, false);

                // Without a token, nothing is fetched and the method returns without logging.
                if (!string.IsNullOrWhiteSpace(secondaryToken))
                {
                    ConfigUtils.FetchAppConfigV2Settings(GetStoreInfoJsonForPostAuthCall(secondaryToken, gacsStoreInfo, transactionId));
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occured while fetching Global App Configuration Service post authentication settings", e);
            }
        }

        /// <summary>
        /// Fetch gacs settings using v2 pre auth flow
        /// </summary>
        /// <param name="gacsStoreInfo">Store which has been configured for Global App Configuration Service integration</param>
        private static void FetchV2PreAuthSettings(StoreInfo gacsStoreInfo, string transactionId)
        {
            Tracer.GACS.Trace($"Fetching GACS settings using legacy flow.");
            // Whatever GetStoreInfoJsonForPreAuthCall returns is passed on, including an empty
            // string when no verified discovery file is found.
            ConfigUtils.FetchAppConfigV2Settings(GetStoreInfoJsonForPreAuthCall(gacsStoreInfo, transactionId));
        }

        /// <summary>
        /// Fetch GACS settings using pre auth flow for On-prem URL without sending client authentication header.
        /// </summary>
        /// <param name="address">Store url</param>
        /// <param name="publicGACSEndpoint">GACS settings endpoint</param>
        /// <param name="isStoreFront">Whether store url is storefront url or not</param>
        public static void FetchV2PreAuthSettingsForOnPremUrl(string address, string publicGACSEndpoint, bool isStoreFront)
        {
            if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                return;

            string transactionId = Guid.NewGuid().ToString();
            var gacsStoreInfo = cwaHelper.GetStoreInfoForServiceRecordId(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
            // Serves only while no configured GACS store is recorded. Once one exists, that
            // store's own flow fetches settings, and this call does nothing.
            if (gacsStoreInfo?.serviceRecordId != null)
            {
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Skipping fetching Global App Configuration Service settings for gateway: $" + address + " as Global App Configuration Settings configured store information found in registry.");
                return;
            }

            // A StoreFront address is sent as storefrontURL as given. Any other address is
            // converted by AuthHelper.GetConfigUrl and sent as gatewayURL.
            var gacsClientUrl = isStoreFront ? new ClientUrl() { storefrontURL = address } : new ClientUrl() { gatewayURL = AuthHelper.GetConfigUrl(address, true) };

            var jsonSettings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore };

            if (gacsClientUrl == null)
            {
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error occurred while fetching pre auth GACS settings: ObrotroClientUrl is null", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while fetching pre auth GACS settings: ObrotroClientUrl is null.");
                return;
            }

            // DefaultValueHandling.Ignore drops the unset URL property, so the JSON holds a single
            // URL field. That JSON is UTF-8 encoded, then Base64 encoded for the header.
            string base64ClientUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(gacsClientUrl, jsonSettings)));
            // No store is known yet, so the private endpoint, store id and config URL are sent
            // empty with AuthCall false; publicGACSEndpoint is the only endpoint used.
            ConfigUtils.FetchAppConfigV2Settings(JsonConvert.SerializeObject(new StoreInformation()
            {
                PublicGACSEndpoint = publicGACSEndpoint, // use storefront url for discovering endpoints
                PrivateGACSEndpoint = "",
                StoreId = "",
                ConfigUrl = "",
                AuthCall = false,
                GacsHeaders = new GacsHeaders()
                {
                    ObrotroClientUrl = base64ClientUrl,
                    ObrotroClientDeviceId = cwaHelper.GetClientIdForWindows(),
                    ObrotroTransactionId = transactionId,
                    ObrotroClientInstallMetadata = GacsRegistryUtility.GetInstallMetadataHeaderValue()
                }
            }));
        }

        /// <summary>
        /// Form store info json for pre auth call to fetch GACS settings.
        /// </summary>
        /// <param name="gacsStoreInfo">Store which has been configured for Global App Configuration Service integration</param>
        /// <returns>store info json for pre auth call to fetch GACS settings.</returns>
        private static string GetStoreInfoJsonForPreAuthCall(StoreInfo gacsStoreInfo, string transactionId)
        {
            // Every early exit leaves the result as the empty string, which callers still pass to
            // ConfigUtils.FetchAppConfigV2Settings.
            string storeInfoJson = string.Empty;
            try
            {
                // This call also writes the verified endpoints into gacsStoreInfo, so the
                // PublicGACSEndpoint and PrivateGACSEndpoint used below come from the discovery
                // file.
                if (!ConsiderGacsEndpointsFromDiscoveryFile(gacsStoreInfo))
                {
                    return storeInfoJson;
                }

                var provider = providers?.FirstOrDefault(p => p.ServiceRecordId == gacsStoreInfo.serviceRecordId);
                // ConfigUrl is sent in the form AuthHelper.GetConfigUrl returns with true, while
                // the encoded client URL header is built from the provider.
                string configUrl = AuthHelper.GetConfigUrl(gacsStoreInfo.configUrl, true);

                Tracer.GACS.Trace($"Gacs store SRID from provider: {provider.ServiceRecordId}, from registry: {gacsStoreInfo.serviceRecordId}");
                if (provider == null)
                {
                    return storeInfoJson;
                }

                // The auth-domain header is filled only for cloud accounts; on-prem stores send an
                // empty value.
                string authDomain = provider.IsCloudAccount() == true ? gacsStoreInfo.authDomain : string.Empty;
                var storeInfo = new StoreInformation()
                {
                    PublicGACSEndpoint = gacsStoreInfo.PublicGACSEndpoint,
                    PrivateGACSEndpoint = gacsStoreInfo.PrivateGACSEndpoint,
                    StoreId = gacsStoreInfo.StoreId,
                    ConfigUrl = configUrl,
                    AuthCall = false,
                    GacsHeaders = new GacsHeaders()
                    {
                        ObrotroAuthdomain = authDomain,
                        ObrotroClientUrl = AuthHelper.GetEncodedClientUrl(provider),
                        ObrotroClientDeviceId = cwaHelper.GetClientIdForWindows(),
                        ObrotroTransactionId = transactionId,
                        ObrotroClientInstallMetadata = GacsRegistryUtility.GetInstallMetadataHeaderValue()
                    }
                };

                // An empty encoded client URL aborts the request, after a breadcrumb is recorded
                // for crash reporting.
                if (string.IsNullOrWhiteSpace(storeInfo.GacsHeaders.ObrotroClientUrl))
                {
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error occurred while getting encoded Client Url for GACS settings: ObrotroClientUrl is null/empty", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while getting encoded Client Url for GACS settings: ObrotroClientUrl is null/empty.");
                    return storeInfoJson;
                }
                storeInfoJson = JsonConvert.SerializeObject(storeInfo);
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while preparing store info json for pre auth GACS settings: {e}.");
            }

            // The pre-auth JSON carries no Authorization header, so it is logged in full.
            Tracer.GACS.Trace($"Store info json for pre auth GACS settings: {storeInfoJson}.");
            return storeInfoJson;
        }

        /// <summary>
        /// Given the configUrl, compute the discovery json file path where GACS discovery json gets persisted.
        /// </summary>
        /// <param name="url">
        /// Store url (storefront or gateway url).
        /// </param>
        /// <returns>
        /// Discovery json file path where GACS discovery json gets persisted.
        /// </returns>
        private static string GetGacsDiscoveryJsonFilePath(string url, string storeName = null)
        {
            // The file name is derived from the URL by ExtractFileNameFromUrl and placed in the
            // storage folder by GetFullyQualifiedPath. A blank URL or an empty derived name
            // returns the empty string, which File.Exists in GetGacsDiscoveryStatus reports as
            // missing.
            string gacsDiscoverJsonFilePath = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    Tracer.GACS.Error($"Store url is null or empty.");
                    return gacsDiscoverJsonFilePath;
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Processing URL: {url}, StoreName: {storeName}");

                // Extract filename using the unified method
                string fileName = ExtractFileNameFromUrl(url);

                if (string.IsNullOrWhiteSpace(fileName))
                {
                    Tracer.GACS.Error($"Failed to extract filename from URL: {url}");
                    return gacsDiscoverJsonFilePath;
                }

                // Build fully qualified path
                gacsDiscoverJsonFilePath = GetFullyQualifiedPath(fileName);
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"Error occurred while getting discovery json file path for URL: {url}", e);
            }

            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                $"Discovery json file path for url ({url}): {gacsDiscoverJsonFilePath}.");
            return gacsDiscoverJsonFilePath;
        }

        /// <summary>
        /// Extracts a sanitized file name from a URL for discovery file naming.
        /// Implements logic: host for simple URLs, host-storename for /Obrotro/ paths.
        /// </summary>
        private static string ExtractFileNameFromUrl(string url)
        {
            try
            {
                // Handle values that are not absolute URLs
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    // A value that is not an absolute URL is used as plain text. Every character
                    // other than letters, digits, ".", "_", "-" and "@" becomes "_", then "@"
                    // becomes "_at_"; for example "my store@x" becomes "my_store_at_x".
                    return Regex.Replace(url, "[^a-zA-Z0-9._\\-@]", "_")
                               .Replace("@", "_at_");
                }

                string host = uri.Host;
                string path = uri.AbsolutePath;

                // Pattern for /Obrotro/ URLs (should include store name)
                if (!string.IsNullOrWhiteSpace(path) &&
                    path.Contains("/Obrotro/", StringComparison.OrdinalIgnoreCase))
                {
                    int obrotroIndex = path.IndexOf("/Obrotro/", StringComparison.OrdinalIgnoreCase);
                    if (obrotroIndex >= 0)
                    {
                        // Taking eight characters leaves the slash that ends "/Obrotro/" at the
                        // start, and the split with RemoveEmptyEntries discards it. For the path
                        // /Obrotro/Store1/Web on host H, the parts are Store1 and Web, and the
                        // result is "H-Store1".
                        string afterObrotro = path.Substring(obrotroIndex + 8); // Skip "/Obrotro/"
                        string[] pathParts = afterObrotro.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                        if (pathParts.Length > 0)
                        {
                            string storeName = pathParts[0];
                            return $"{host}-{storeName}";
                        }
                    }
                }

                // Default: Use host only
                return host;
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error extracting filename from URL {url}: {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Write the gacs discovery response to the disk.
        /// </summary>
        /// <param name="gacsDiscoveryModel">
        /// Gacs Discovery Model which includes "Address", "Signature" and "RawDiscoveryResponse".
        /// </param>
        /// <param name="url">
        /// Store url (storefront or gateway url).
        /// </param>
        public static void WriteGacsDiscoveryResponse(GacsDiscoveryModel gacsDiscoveryModel, string url = "")
        {
            try
            {
                if (gacsDiscoveryModel is null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS discovery response is null or empty", null);
                    return;
                }

                // All three fields are checked before returning, so each missing one gets its own
                // log entry.
                bool isValidDiscoveryResponse = true;
                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.Address))
                {
                    isValidDiscoveryResponse = false;
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Gacs discovery response property (Address) is null or empty.", null);
                }
                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.Signature))
                {
                    isValidDiscoveryResponse = false;
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Gacs discovery response property (Signature) is null or empty.", null);
                }

                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.RawDiscoveryResponse))
                {
                    isValidDiscoveryResponse = false;
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Gacs discovery response property (RawDiscoveryResponse) is null or empty.", null);
                }

                if (!isValidDiscoveryResponse)
                {
                    return;
                }

                // With no url argument, the model's Address decides the file name.
                url = string.IsNullOrWhiteSpace(url) ? gacsDiscoveryModel.Address : url;
                // No store name is passed, so the name comes from the URL alone: the host for
                // plain URLs, host-store for /Obrotro/ URLs.
                string discoveryJsonFilePath = GetGacsDiscoveryJsonFilePath(url);
                if (string.IsNullOrWhiteSpace(discoveryJsonFilePath))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Discovery json file path is null or empty.", null);
                    return;
                }

                // Delete old discovery file if it was there earlier without the store name appended, so that there are no remnants which will not even be used in the future.
                DeleteDiscoveryFileNamedWithFqdn(url);

                // Validate path to prevent directory traversal attacks
                string validatedPath = ValidateAndCanonicalizePath(discoveryJsonFilePath);
                if (validatedPath == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Path validation failed: discovery file path is invalid or outside the allowed directory.", null);
                    return;
                }

                string folderPath = Path.GetDirectoryName(validatedPath);
                if (!Directory.Exists(folderPath))
                {
                    // The storage folder is created on the first write.
                    Directory.CreateDirectory(folderPath);
                }

                // Overwrites any earlier file of the same name with the whole model serialized,
                // which is the form GetGacsDiscoveryStatus and ProcessDiscoveryFile deserialize.
                File.WriteAllText(validatedPath, JsonConvert.SerializeObject(gacsDiscoveryModel));
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"Gacs discovery response successfully written to {validatedPath}.");

                // Runs after the write, so the 404 check sees the model that was just saved.
                CheckAndDeleteGacsSettingsFileIfNeeded(gacsDiscoveryModel, url);
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Exception occurred while writing gacs discovery response", e);
            }
        }

        /// <summary>
        /// Deletes the shared settings files only when the model carries status 404 and
        /// config_from_admin.json lists this store. The store's config URL, as
        /// AuthHelper.GetConfigUrl returns it, is UTF-8 and Base64 encoded and looked up as a key
        /// in each site entry. Any other status, a missing file, or no matching key leaves
        /// everything in place.
        /// </summary>
        private static void CheckAndDeleteGacsSettingsFileIfNeeded(GacsDiscoveryModel gacsDiscoveryModel, string url)
        {
            try
            {
                if (gacsDiscoveryModel.StatusCode != null && gacsDiscoveryModel.StatusCode == 404)
                {
                    // The shared settings file lives in the same storage folder as the discovery
                    // files.
                    string sharedConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro\\Receiver\\Storage", "config_from_admin.json");
                    bool isConfigFromAdminPresentForServerId = File.Exists(sharedConfigFilePath);
                    Tracer.GACS.Trace($"Is gacs settings file ({sharedConfigFilePath}) present: {isConfigFromAdminPresentForServerId}.");
                    if (isConfigFromAdminPresentForServerId)
                    {
                        var gacsUrlMapping = JsonConvert.DeserializeObject<GacsUrlMapping>(File.ReadAllText(sharedConfigFilePath));
                        string encodedUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(AuthHelper.GetConfigUrl(url, true)));

                        Tracer.GACS.Trace($"Encoded store url: {encodedUrl}.");
                        if (gacsUrlMapping != null && gacsUrlMapping.Company.Sites.Any(s => s.ContainsKey(encodedUrl)))
                        {
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Gacs discovery status code is 404, so delete gacs settings file.");
                            ConfigUtils.DeleteSharedConfigFiles();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while deleting GACS settings file", e);
            }
        }

        /// <summary>
        /// Checks the configured store's discovery file and picks a recovery step from the result.
        /// The ConfigURL file is checked first; only when it is not Valid is the gateway file
        /// checked, and that status replaces the first. A missing public endpoint only removes the
        /// shared settings. A missing file forces discovery and a fetch. An unreadable or
        /// unverified file is deleted before the same steps. A valid file leads to a fetch, forced
        /// only when isForceSync is true.
        /// </summary>
        public static void ValidateAndFetchGacsSettings(bool isForceSync = false)
        {
            try
            {
                // The configured SRID is read from the registry for each provider compared. With
                // no match, or before Register has run, nothing is fetched.
                IProvider provider = providers?.FirstOrDefault(p => p.ServiceRecordId == GacsRegistryUtility.GetGACSConfiguredStoreSRID());
                if (provider == null)
                {
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"No GACS configured store found in providers list.");
                    return;
                }

                GacsDiscoveryStatus discoveryStatus = GetGacsDiscoveryStatus(provider.ConfigURL, provider.StoreName);
                if (discoveryStatus != GacsDiscoveryStatus.Valid) // Fall back to the gateway url only if needed
                {
                    StringBuilder urlBuilder = new StringBuilder(260);
                    AppReceiver.GetCurrentGatewayforStore(provider.ConfigURL, urlBuilder);
                    if (!string.IsNullOrEmpty(urlBuilder?.ToString()))
                    {
                        discoveryStatus = GetGacsDiscoveryStatus(urlBuilder.ToString(), provider.StoreName);
                    }
                }
                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS discovery status for url ({provider.ConfigURL}): {discoveryStatus}.");

                switch (discoveryStatus)
                {
                    case GacsDiscoveryStatus.DiscoveryEndPointMissing:
                        ConfigUtils.DeleteSharedConfigFiles();
                        break;
                    case GacsDiscoveryStatus.DiscoveryFileMissing:
                        ConfigUtils.DeleteSharedConfigFiles();
                        // Discovery is forced first so that a fresh signed file exists before the
                        // forced fetch reads it.
                        UpdateGACSSettingsEndpointsForAllStores(true);
                        FetchSettings(true);
                        break;
                    case GacsDiscoveryStatus.Valid:
                        FetchSettings(isForceSync);
                        break;
                    case GacsDiscoveryStatus.DiscoverySignatureMissing:
                    case GacsDiscoveryStatus.DiscoveryContentMissing:
                    case GacsDiscoveryStatus.DiscoveryNotValidJson:
                    case GacsDiscoveryStatus.InvalidDiscoverySignature:
                    case GacsDiscoveryStatus.ErrorWhileGettingDiscoveryStatus:
                        ConfigUtils.DeleteSharedConfigFiles();
                        // The file removed is the one derived from the store's ConfigURL and store
                        // name.
                        DeleteGacsDiscoveryFile(GetGacsDiscoveryJsonFilePath(provider.ConfigURL, provider.StoreName));
                        // Forced discovery writes a new file before the forced fetch runs.
                        UpdateGACSSettingsEndpointsForAllStores(true);
                        FetchSettings(true);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while validating and fetching GACS settings", e);
            }
        }

        /// <summary>
        /// Get the Global App Configuration Service discovery status for the store.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="storeName"></param>
        /// <returns>Discovery status for the store</returns>
        private static GacsDiscoveryStatus GetGacsDiscoveryStatus(string url, string storeName)
        {
            // Checks run in order, and the first failure decides the status. The order is: file
            // exists, JSON parses, Signature present, RawDiscoveryResponse present, signature
            // verifies, public endpoint with a URL present. Any exception, including one from
            // signature validation, maps to ErrorWhileGettingDiscoveryStatus.
            try
            {
                string discoveryJsonFilePath = GetGacsDiscoveryJsonFilePath(url, storeName);
                if (!File.Exists(discoveryJsonFilePath))
                {
                    Tracer.GACS.Error($"Discovery file not found at path: {discoveryJsonFilePath}.");
                    return GacsDiscoveryStatus.DiscoveryFileMissing;
                }

                string discoveryContent = File.ReadAllText(discoveryJsonFilePath);
                GacsDiscoveryModel gacsDiscoveryModel = JsonConvert.DeserializeObject<GacsDiscoveryModel>(discoveryContent);
                if (gacsDiscoveryModel is null)
                {
                    Tracer.GACS.Error($"Discovery file content is not a valid json: {discoveryContent}.");
                    return GacsDiscoveryStatus.DiscoveryNotValidJson;
                }

                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.Signature))
                {
                    Tracer.GACS.Error($"Signature not found in discovery json: {discoveryContent}.");
                    return GacsDiscoveryStatus.DiscoverySignatureMissing;
                }

                if (string.IsNullOrWhiteSpace(gacsDiscoveryModel.RawDiscoveryResponse))
                {
                    Tracer.GACS.Error($"Raw discovery response not found in discovery json: {discoveryContent}.");
                    return GacsDiscoveryStatus.DiscoveryContentMissing;
                }

                // Check signature
                AccountConfigCallbackResponse accountConfigCallbackResponse = AccountConfigCommon.ValidateCertChainAndPayload(JsonConvert.SerializeObject(new ValidateCertChainAndPayloadParams
                {
                    signature = gacsDiscoveryModel.Signature,
                    payload = gacsDiscoveryModel.RawDiscoveryResponse
                }));

                if (!accountConfigCallbackResponse.payload.isValid)
                {
                    Tracer.GACS.Error($"Signature validation failed for discovery json contents: {discoveryContent}.");
                    return GacsDiscoveryStatus.InvalidDiscoverySignature;
                }

                DiscoveryResponseModel gacsSettingsEndpoints = JsonConvert.DeserializeObject<DiscoveryResponseModel>(gacsDiscoveryModel.RawDiscoveryResponse);
                // A private endpoint alone is not enough here; null at any level of the endpoint
                // list counts as missing.
                if (!(gacsSettingsEndpoints?.Workspace?.GacsSettingsEndpointsList?.Any(gse => "public".Equals(gse.Name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(gse.Url)) ?? false))
                {
                    Tracer.GACS.Trace($"GACS public endpoint not present in discovery json: {discoveryContent}.");
                    return GacsDiscoveryStatus.DiscoveryEndPointMissing;
                }

                return GacsDiscoveryStatus.Valid;
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while checking gacs discovery status: {e}.");
                return GacsDiscoveryStatus.ErrorWhileGettingDiscoveryStatus;
            }
        }

        /// <summary>
        /// Deletes the gacs discovery file with fqdn and path name.
        /// </summary>
        private static void DeleteDiscoveryFileNamedWithFqdn(string url)
        {
            //Deleting the discovery file stored with just fqdn and path name, rather than the fqdn name with store name appended for some uniqueness, to avoid leftover files which will never get used in future, when there is clash in file name.
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Store url is null or empty.", null);
                    return;
                }
                // Splitting on the scheme prefixes and "/Obrotro/" and keeping the first piece
                // leaves the host plus any path before /Obrotro/. An /Obrotro/ URL on host H gives
                // "H", so H.json. Host H with path /p gives "H/p", which GetFullyQualifiedPath
                // turns into H-p.json. For a host-only URL this is the file about to be written,
                // which is then rewritten.
                string fileName = (url.Split(new[] { "http://", "https://", "/Obrotro/" }, StringSplitOptions.RemoveEmptyEntries).First());
                string discoveryJsonFilePath = GetFullyQualifiedPath(fileName);

                //Path validation happens in DeleteGacsDiscoveryFile
                DeleteGacsDiscoveryFile(discoveryJsonFilePath);
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while deleting fqdn discovery file path for url ({url})", e);
            }
        }

        /// <summary>
        /// Validates and canonicalizes a file path, ensuring it stays within the allowed base directory.
        /// Prevents path traversal attacks by rejecting paths outside the base directory.
        /// </summary>
        /// <param name="path">The path to validate</param>
        /// <returns>Canonicalized path if valid, null if invalid (caller should handle gracefully)</returns>
        private static string ValidateAndCanonicalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Path validation failed: path is null or empty.", null);
                return null;
            }

            try
            {
                string baseDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Obrotro\Receiver\Storage");

                // Canonicalize both paths to resolve any ".." sequences and normalize
                string resolvedPath = Path.GetFullPath(path);
                // The base gets a trailing separator before the prefix test, so a sibling folder
                // such as Storage2 does not count as inside Storage. A path like Storage\..\x.json
                // resolves to Receiver\x.json and is rejected.
                string canonicalBaseDir = Path.GetFullPath(baseDir + Path.DirectorySeparatorChar);

                // Ensure the resolved path is within the base directory
                if (!resolvedPath.StartsWith(canonicalBaseDir, StringComparison.OrdinalIgnoreCase))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Path validation failed: resolved path '{resolvedPath}' is outside the allowed directory '{canonicalBaseDir}'.", null);
                    return null;
                }

                return resolvedPath;
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"Path validation failed for '{path}': {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Get fully qualified discovery json file path from file Name. 
        /// File path resolution and validation.
        /// </summary>
        /// <param name="fileName">Discovery json file name</param>
        /// <returns>Fully qualified discovery json file path</returns>
        private static string GetFullyQualifiedPath(string fileName)
        {
            string discoveryJsonFilePath = string.Empty;
            try
            {
                // Remove path traversal sequences before sanitizing
                string safeName = Regex.Replace(fileName, @"[\\/\?:*""<>|]+|\.\.+", "-").TrimEnd('-');
                string discoveryJsonFileName = $"{safeName}.json";
                string baseDir = Path.Combine(
                               Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                               @"Obrotro\Receiver\Storage");

                discoveryJsonFilePath = Path.Combine(baseDir, discoveryJsonFileName);

                // Canonicalize to absolute path and validate it stays within base directory
                string resolvedPath = Path.GetFullPath(discoveryJsonFilePath);
                string canonicalBaseDir = Path.GetFullPath(baseDir + Path.DirectorySeparatorChar);
                // Same containment test as ValidateAndCanonicalizePath; a name that escapes the
                // folder yields the empty string.
                if (!resolvedPath.StartsWith(canonicalBaseDir, StringComparison.OrdinalIgnoreCase))
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                        $"Path traversal attempt detected for file name ({fileName}). Resolved path escapes base directory.", null);
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while getting fully qualified discovery file path for file name ({fileName})", e);
            }

            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Fully qualified discovery json file path: {discoveryJsonFilePath}.");
            return discoveryJsonFilePath;
        }

        /// <summary>
        /// Deletes gacs discovery json file.
        /// </summary>
        /// <param name="discoveryJsonFilePath">Discovery json file path</param>
        private static void DeleteGacsDiscoveryFile(string discoveryJsonFilePath)
        {
            try
            {
                // Validate path to prevent directory traversal attacks
                string validatedPath = ValidateAndCanonicalizePath(discoveryJsonFilePath);
                if (validatedPath == null)
                {
                    Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Path validation failed: discovery file path is invalid or outside the allowed directory.", null);
                    return;
                }

                // An absent file is not an error; only an existing validated path is deleted.
                if (File.Exists(validatedPath))
                {
                    File.Delete(validatedPath);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Discovery json file ({validatedPath}) deleted successfully.");
                }
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"Error occurred while deleting discovery json file", e);
            }
        }


        /// <summary>
        /// Form store info json for post auth call to fetch GACS settings.
        /// </summary>
        /// <param name="secondaryToken">secondary token obtained after authentication</param>
        /// <returns>Store info json</returns>
        private static string GetStoreInfoJsonForPostAuthCall(string secondaryToken, StoreInfo gacsStoreInfo, string transactionId)
        {
            string storeInfoJson = string.Empty;
            try
            {
                // As in the pre-auth builder, endpoints are first loaded from a verified discovery
                // file, and no such file means an empty result.
                if (!ConsiderGacsEndpointsFromDiscoveryFile(gacsStoreInfo))
                {
                    return storeInfoJson;
                }

                string configUrl = AuthHelper.GetConfigUrl(gacsStoreInfo.configUrl, true);

                var provider = providers?.FirstOrDefault(p => p.ServiceRecordId == gacsStoreInfo.serviceRecordId);
                Tracer.GACS.Trace($"Gacs store SRID from provider: {provider.ServiceRecordId}, from registry: {gacsStoreInfo.serviceRecordId}");
                if (provider == null)
                {
                    return storeInfoJson;
                }

                string authDomain = provider.IsCloudAccount() == true ? gacsStoreInfo.authDomain : string.Empty;
                // Differs from the pre-auth JSON only by AuthCall true and the Authorization
                // header carrying the secondary token.
                var storeInfo = new StoreInformation()
                {
                    PublicGACSEndpoint = gacsStoreInfo.PublicGACSEndpoint,
                    PrivateGACSEndpoint = gacsStoreInfo.PrivateGACSEndpoint,
                    StoreId = gacsStoreInfo.StoreId,
                    ConfigUrl = configUrl,
                    AuthCall = true,
                    GacsHeaders = new GacsHeaders()
                    {
                        ObrotroAuthdomain = authDomain,
                        ObrotroClientUrl = AuthHelper.GetEncodedClientUrl(provider),
                        ObrotroClientDeviceId = cwaHelper.GetClientIdForWindows(),
                        Authorization = $"ObrotroAuth {secondaryToken}",
                        ObrotroTransactionId = transactionId,
                        ObrotroClientInstallMetadata = GacsRegistryUtility.GetInstallMetadataHeaderValue()
                    }
                };

                if (string.IsNullOrWhiteSpace(storeInfo.GacsHeaders.ObrotroClientUrl))
                {
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error occurred while preparing store info json for pre auth GACS settings: ObrotroClientUrl is null", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while preparing store info json for pre auth GACS settings: ObrotroClientUrl is null.");
                    return storeInfoJson;
                }
                // The real token is serialized here first, and the Authorization value is
                // overwritten only afterwards for the logged copy, so these two steps must stay in
                // this order.
                storeInfoJson = JsonConvert.SerializeObject(storeInfo);

                storeInfo.GacsHeaders.Authorization = "<secondary-token>"; // hiding secondary token in logs.
                string loggedStoreInfoJson = JsonConvert.SerializeObject(storeInfo);
                Tracer.GACS.Trace($"Store info json for post auth GACS settings: {loggedStoreInfoJson}.");
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while preparing store info json for post auth GACS settings: {e}.");
            }

            return storeInfoJson;
        }

        /// <summary>
        /// Start settings timer to fetch GACS settings
        /// </summary>
        private static void StartSettingsTimer()
        {
            try
            {
                lock (_legacyTimerLock)
                {
                    if (Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        return;
                    }

                    if (settingsTimer != null && settingsTimer.Enabled)
                    {
                        return;
                    }

                    double interval = GacsRegistryUtility.GetGacsSettingsFetchIntervalInMS();
                    settingsTimer = new Timer(interval);
                    settingsTimer.Elapsed += (s, e) =>
                    {
                        // The flag is checked again on every tick because it can flip while the
                        // timer runs; after a flip to the common flow, ticks do nothing until the
                        // timer is killed.
                        if (!Config.IsCommonGacsLibraryFlowEnabled)
                        {
                            // Called without force, so FetchSettings throttles the fetch, unless
                            // the discovery file needs recovery, which forces it.
                            ValidateAndFetchGacsSettings();
                        }
                    };
                    settingsTimer.Start();

                    Tracer.GACS.Trace($"Settings timer started with interval: {interval} ms.");
                }
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while starting settings timer: {e}.");
            }
        }

        /// <summary>
        /// Stop settings timer
        /// </summary>
        private static void KillSettingsTimer(){
            try{
                lock (_legacyTimerLock)
                {
                    // Stop, dispose and clear under the lock, so that StartSettingsTimer creates a
                    // fresh timer next time. A tick already dispatched to the thread pool may
                    // still run once after Stop.
                    settingsTimer?.Stop();
                    settingsTimer?.Dispose();
                    settingsTimer = null;
                    Tracer.GACS.Trace("Settings timer killed successfully.");
                }
            }
            catch (Exception e){
                Tracer.GACS.Error($"Error occurred while killing settings timer: {e}.");
            }
        }

        private static void KillDiscoveryTimer()
        {
            try
            {
                lock (_legacyTimerLock)
                {
                    // Same pattern for the discovery timer, reached only through
                    // StopLegacyPeriodicRefresh.
                    discoveryTimer?.Stop();
                    discoveryTimer?.Dispose();
                    discoveryTimer = null;
                    Tracer.GACS.Trace("Discovery timer killed successfully.");
                }
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error occurred while killing discovery timer: {e}.");
            }
        }

        /// <summary>
        /// Re-arm the legacy GACS timer/endpoint-refresh machinery after the build flipped from common back to legacy.
        /// </summary>
        public static void StartLegacyPeriodicRefresh()
        {
            try
            {
                if (Config.IsCommonGacsLibraryFlowEnabled)
                {
                    return;
                }

                // Endpoints are refreshed first so the forced validation reads freshly written
                // discovery files; then both timers are armed. The start methods keep any timer
                // that is already running.
                UpdateGACSSettingsEndpointsForAllStores(true);
                ValidateAndFetchGacsSettings(true);
                StartSettingsTimer();
                StartDiscoveryTimer();
                Tracer.GACS.Trace("StartLegacyPeriodicRefresh: legacy GACS refresh armed after flip to legacy.");
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"StartLegacyPeriodicRefresh error: {e}.");
            }
        }

        /// <summary>
        /// Stop the legacy GACS timers/endpoint-refresh machinery because the build flipped to common.
        /// </summary>
        public static void StopLegacyPeriodicRefresh()
        {
            // No flag check here: both timers are stopped unconditionally, and
            // StartLegacyPeriodicRefresh can arm them again.
            KillSettingsTimer();
            KillDiscoveryTimer();
            Tracer.GACS.Trace("StopLegacyPeriodicRefresh: legacy GACS periodic refresh stopped after flip to common.");
        }

        /// <summary>
        /// Delete gacs settings file from local app data folder.
        /// This file contains GACS settings fetched using pre-auth flow.
        /// </summary>
        /// <param name="e">
        /// StoreDeletion event arguments, contains service record id of the store which got deleted.
        /// </param>
        public static void DeleteConfigJsonFileAndLastUpdatedTime(EventArgs e)
        {
            try
            {
                if (e is StoreDeletionEventArgs eventArgs)
                {
                    // Whether the deleted store was the configured GACS store decides which
                    // cleanup runs below.
                    bool isGACSConfiguredStore = string.Equals(eventArgs.serviceRecordId, GacsRegistryUtility.GetGACSConfiguredStoreSRID(), StringComparison.OrdinalIgnoreCase);
                    Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $" Store deleted ({eventArgs.storeUrl}), service record id {eventArgs.serviceRecordId}, is Global App Configuration Service configured store: {isGACSConfiguredStore}.");

                    // Counts the stores other than the deleted one. When exactly one remains, any
                    // store disabled by the single-store policy is enabled again with its recorded
                    // allow type; with two or more remaining, nothing is re-enabled.
                    if (providers.Count(provider => provider?.ServiceRecordId != eventArgs.serviceRecordId) == 1)
                    {
                        // Only one store remains, enable stores disabled by GACS
                        foreach (var provider in providers)
                        {
                            if (provider?.ServiceRecordId != eventArgs.serviceRecordId && provider.GetDisabledByGACS())
                            {
                                string id = Guid.NewGuid().ToString();
                                AccountConfigController.GetInstance().EnableStoreByGACS(id, provider.ServiceRecordId, provider.GetStoreAdditionAllowType());
                            }
                        }
                    }

                    // Common flow: drop the configured SRID if this was the GACS store, remove library configuration
                    // and observer for the deleted store, then reconcile the remaining stores.
                    if (Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        if (isGACSConfiguredStore)
                        {
                            // Common flow: the configured SRID is dropped before the deleted
                            // store's configuration and observer are removed, and reconcile then
                            // receives the deleted SRID.
                            GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
                        }
                        AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.RemoveConfigurationAndObserver(eventArgs.serviceRecordId);
                        // Clear hybrid metadata when the GACS configured store was deleted.
                        if (isGACSConfiguredStore)
                        {
                            GACSHybridUtility.DeleteGACSHybridStoresFile();
                            ConfigUtils.DeleteHybridMetadataFile();
                            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                "GACS hybrid metadata cleared for deleted GACS store; library configuration/settings removed via RemoveConfigurationAndObserver.");
                        }
                        AccountConfig.GACS.CommonFlow.GacsCommonFlow.ReconcileConfiguredStore(eventArgs.serviceRecordId);
                    }
                    else if (isGACSConfiguredStore)
                    {
                        // Legacy cleanup path.
                        ConfigUtils.CWAShareConfigSdkInit("");
                        // Legacy flow: only deleting the configured store clears the shared
                        // settings files, both timestamps, the configured SRID and the hybrid
                        // stores file. Deleting any other store leaves all of these in place.
                        ConfigUtils.DeleteSharedConfigFiles();
                        GacsRegistryUtility.DeleteLastUpdatedTimeForGacs("LastGacsDiscoveryRefreshTime");
                        GacsRegistryUtility.DeleteLastUpdatedTimeForGacs("LastGacsSettingsFetchTime");
                        GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
                        GACSHybridUtility.DeleteGACSHybridStoresFile();
                        Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS settings json file and last updated settings and refresh time deleted");
                    }

                    // Runs in both flows. The lookup succeeds only while the deleted store is
                    // still in the shared list, and then every candidate discovery file for it is
                    // removed.
                    var deletedProvider = providers?.FirstOrDefault(p => string.Equals(p.ServiceRecordId, eventArgs.serviceRecordId, StringComparison.OrdinalIgnoreCase));
                    if (deletedProvider != null)
                    {
                        DeleteAllDiscoveryFilesForProvider(deletedProvider);
                        Tracer.GACS.Trace($"Discovery files deleted for store: {deletedProvider.ConfigURL}, srId: {eventArgs.serviceRecordId}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, "Error occurred while deleting configuration stored in json file", ex);
            }
        }
        /// <summary>
        /// Delete all discovery files for a provider.
        /// </summary>
        private static void DeleteAllDiscoveryFilesForProvider(IProvider provider)
        {
            try
            {
                if (provider == null)
                    return;

                // Candidates come from both the config URL and the gateway URL and are built the
                // same way as when reading, so every name the store may have been saved under is
                // tried.
                string[] urlsToCheck = new[] { provider.ConfigURL, GetGatewayUrl(provider.ConfigURL) };
                // Holds the validated paths already deleted, compared without case, so a path
                // produced by both URLs is skipped the second time; its count is the number of
                // files removed.
                HashSet<string> filesToDelete = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var url in urlsToCheck)
                {
                    if (string.IsNullOrWhiteSpace(url))
                        continue;

                    var possiblePaths = GetAllPossibleDiscoveryFilePaths(url, provider.StoreName);

                    foreach (var path in possiblePaths)
                    {
                        if (string.IsNullOrWhiteSpace(path))
                            continue;

                        // Validate path before any file system operations
                        try
                        {
                            // Validate path to prevent directory traversal attacks
                            string validatedPath = ValidateAndCanonicalizePath(path);
                            if (validatedPath == null)
                                continue; // Skip invalid paths gracefully

                            if (filesToDelete.Contains(validatedPath))
                                continue; // Already deleted

                            // Check and delete on the same validated path
                            if (File.Exists(validatedPath))
                            {
                                File.Delete(validatedPath);
                                filesToDelete.Add(validatedPath);
                                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                                    $"Discovery json file deleted: {validatedPath}");
                            }
                        }
                        catch (Exception fileEx)
                        {
                            // Errors are handled per file, so one failed delete does not stop the
                            // rest.
                            Tracer.GACS.Error($"Error deleting discovery file {path}: {fileEx}");
                        }
                    }
                }

                Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS,
                    $"Total discovery files deleted for provider {provider.ServiceRecordId}: {filesToDelete.Count}");
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error in DeleteAllDiscoveryFilesForProvider for provider {provider?.ServiceRecordId}: {ex}");
            }
        }

        /// <summary>
        /// Legacy GACS settings fetch method using specialized configUrl format + x-obrotro-client-url header
        /// Used when the common GACS library flow is disabled.
        /// </summary>
        private static void FetchSettingsUsingLegacyMethod(UtilityDotNet.StoreInfo gacsStoreInfo, string transactionId)
        {
            try
            {
                // Always sends the pre-auth request, whatever requiresClientAuthentication says;
                // an authenticated fetch for this store is left to FetchSettingsAfterLogin.
                if (gacsStoreInfo == null)
                {
                    Tracer.GACS.Error($"gacsStoreInfo cannot be cast to StoreInfo for legacy method");
                    return;
                }

                // Call legacy ConfigUtils.FetchAppConfigV2Settings
                ConfigUtils.FetchAppConfigV2Settings(GetStoreInfoJsonForPreAuthCall(gacsStoreInfo, transactionId));

                // Update timestamp
                GacsRegistryUtility.SetCurrentTimeForGacs("LastGacsSettingsFetchTime");

                Tracer.GACS.Trace($"Successfully used legacy GACS settings fetch method");
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"Error in FetchSettingsUsingLegacyMethod: {e}");
            }
        }

        /// <summary>
        /// Result of a GACS discovery attempt for a single store.
        /// </summary>
        private class GacsDiscoveryResult
        {
            /// <summary>
            /// True when at least one of the two endpoints is non-blank; only
            /// TryDiscoveryForProvider sets it.
            /// </summary>
            public bool HasEndpoints { get; set; }

            /// <summary>
            /// Defaults to the empty string, so an unsuccessful result clears a provider's stored
            /// endpoint rather than passing null.
            /// </summary>
            public string PublicEndpoint { get; set; } = string.Empty;

            public string PrivateEndpoint { get; set; } = string.Empty;
        }
    }
}
