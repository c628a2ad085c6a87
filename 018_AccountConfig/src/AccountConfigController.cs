/*
 * Connects a web-based add-account UI to the native host. The most recently constructed
 * AccountConfigController is published through static state, and calls from page script reach it
 * through a bridge object registered on the browser view. It turns their JSON parameters into
 * typed event arguments and raises static handlers that the host attaches to add cloud,
 * on-premises, custom-portal and discovered stores, and results go back through the bridge's
 * on...Complete methods. Legacy store setup is handed to the Receiver process under a request id
 * that is kept until HandleConfigCRResponse gets Receiver's status. Some calls block a thread
 * until the web layer answers through SetResponse, keyed by id in requestMap; CleanExit releases
 * them all, and SetTestPremise must run before the constructor to swap dependencies and supply the
 * task completion sources the background flows signal.
 */
using AccountConfig.WebToNativeAccountMigration;
using AccountConfigLib;
using AccountMigration;
using Accounts;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary.Win32;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.WebToNativeMigration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SentryCrashReportingHelper;
using Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using static AccountConfig.GACS.CommonFlow.GacsConfigLifecycle;
using System.Text.RegularExpressions;

namespace AccountConfig
{
    /// <summary>
    /// Exposed to COM with a generated dual interface, so the public members form an interface that
    /// COM callers see; changing a public signature changes that interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [SupportedOSPlatform("windows")]
    public class AccountConfigController : IAccountConfigController
    {
        /// <summary>
        /// Holds the additions queued by ConfigureNewAccountWithoutUI while storage is not ready.
        /// AccountConfigReady raises it, and CleanExit sets it to null, which drops anything still
        /// queued.
        /// </summary>
        public static event EventHandler AccountConfigReadyEvent;

        /// <summary>
        /// Shared by all instances. The constructor creates it only when it is null, so a bridge
        /// supplied by SetTestPremise is kept. Dispose sets it back to null so the next instance
        /// builds a new one bound to itself.
        /// </summary>
        private static IAccountConfigBridge accConfigBridge;

        /// <summary>
        /// Set by AccountConfigReady and cleared by Dispose. ConfigureNewAccountWithoutUI reads it
        /// to choose between adding at once and queueing.
        /// </summary>
        public static bool IsAccountConfigReady { get; set; } = false;

        /// <summary>
        /// The constructor replaces it with a new CTXBrowserFactory unless SetTestPremise installed
        /// a factory first.
        /// </summary>
        public static ICTXBrowserFactory browserFactory;

        /// <summary>
        /// Set only by SetTestPremise. While true, the constructor keeps the injected dependencies
        /// instead of creating real ones.
        /// </summary>
        public static bool isTestInstance = false;

        /// <summary>
        /// Id of the account that Receiver reported as selected. ProcessAccountInfoFromReceiver
        /// takes it from accountInfo and PickAndAddAccountFromAccountsList uses it; blank means no
        /// single account was chosen.
        /// </summary>
        public string SelectedAccount { get; private set; }

        public static EventHandler GetAccountsHandler { get; set; }

        /// <summary>
        /// Raised with the failing store URL when OnAddAccountWithoutUIComplete gets a non-zero
        /// status; the sender is null.
        /// </summary>
        public static EventHandler<AddAccountWithoutUIErrorEventArgs> OnAddAccountWithoutUIError { get; set; }

        /// <summary>
        /// Raised on a pool thread by StartCloudStoreFlow with the parsed cloud store parameters;
        /// subscribers report back through the Callback in the event arguments.
        /// </summary>
        public static EventHandler AddNewCloudProviderHandler { get; set; }

        /// <summary>
        /// Raised by StartCustomPortalFlow and, for each allowedWebStoreURL entry, by
        /// SetAddressDiscoveredStoreUrlsV2.
        /// </summary>
        public static EventHandler AddNewCustomPortalProviderHandler { get; set; }

        /// <summary>
        /// Raised on a pool thread by StartOnPremStoreFlow.
        /// </summary>
        public static EventHandler AddNewOnPremProviderHandler { get; set; }

        /// <summary>
        /// Raised to register public and private GACS settings endpoints for a store. The legacy
        /// flow, AddSelectedAccount and PickAndAddAccountFromAccountsList raise it, and only when
        /// authenticated GACS is enabled.
        /// </summary>
        public static EventHandler AddEndpointsHandler { get; set; }

        /// <summary>
        /// Raised by DisableStoreByGACS with the service record id and allow type; the transaction
        /// id is only logged.
        /// </summary>
        public static EventHandler DisableStoreByGACSHandler { get; set; }

        /// <summary>
        /// Raised by EnableStoreByGACS with the same arguments as the disable handler.
        /// </summary>
        public static EventHandler EnableStoreByGACSHandler { get; set; }

        /// <summary>
        /// Invoked by ShowAccounts. SetTestPremise adds to it and Dispose clears it.
        /// </summary>
        public static Action AccountsProviderHandler { get; set; }

        /// <summary>
        /// Invoked by DoTryAgain and cleared by Dispose.
        /// </summary>
        public static Action TryAgainProviderHandler { get; set; }

        /// <summary>
        /// CurrentDispatcherWrapper.Instance in production. Dispose sets it to null.
        /// </summary>
        public static IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Ids of legacy store requests waiting for Receiver's reply. StartLegacyStoreFlow adds an
        /// id before calling ConfigureCR, and HandleConfigCRResponse removes it.
        /// </summary>
        public List<string> PreservedRequestId { get { return _preservedRequestID; } set { _preservedRequestID = value; } }

        /// <summary>
        /// Native handle of the main WPF window, set by OnMainWindowLoaded and passed to
        /// Receiver.ConfigureCR. It stays IntPtr.Zero until that handler has run.
        /// </summary>
        public static IntPtr WpfWindowHandle { get; private set; }

        /// <summary>The GACS client that the settings fetch uses.</summary>
        public static LibGacsClientService.Net.IGacsClientService GacsClient => LibGacsClientService.Net.GacsClientService.SharedService();

        /// <summary>
        /// Adds a store without the add-account form, deferring the work until storage is ready.
        /// When not ready, a closure capturing the arguments is subscribed to
        /// AccountConfigReadyEvent and runs against whatever _instance holds at that moment.
        /// Because CleanExit nulls the event, calls queued before shutdown are discarded. The
        /// argument order differs from AddAccountWithoutUI, where configuredByAdmin is second.
        /// </summary>
        public static void ConfigureNewAccountWithoutUI(string configUrl, String serviceRecordId = null, bool isDiscoveredByEmail = false, String sourceAddress = "", string configuredByAdmin = "false", bool allowCredUi = true)
        {
            Tracer.AccountConfig.Trace("Adding the account using the config Url " + configUrl);
            if (IsAccountConfigReady)
            {
                _instance.AddAccountWithoutUI(configUrl, configuredByAdmin, serviceRecordId, isDiscoveredByEmail, sourceAddress, allowCredUi);
            }
            else
            {
                AccountConfigReadyEvent += (s, e) =>
                {
                    _instance.AddAccountWithoutUI(configUrl, configuredByAdmin, serviceRecordId, isDiscoveredByEmail, sourceAddress, allowCredUi);
                };
            }
        }

        /// <summary>
        /// Browser view that hosts the add-account web UI. The constructor registers the bridge on
        /// it as the accountConfigNative script object.
        /// </summary>
        public Dazzle.Browsers.ICtxWebBrowser AccountConfigView { get; set; }

        /// <summary>
        /// Installs test doubles into the static state and must be called before the constructor,
        /// which checks isTestInstance and then skips creating real dependencies. Handlers are
        /// attached with +=, so repeated calls stack subscribers. This is the only place that
        /// creates taskCompletionSources. The dictionary starts empty and the flows index it by
        /// key, so a test must add a source for each key whose flow it runs, because the indexer
        /// throws KeyNotFoundException for a missing key.
        /// </summary>
        public static void SetTestPremise(
            ICTXBrowserFactory factory,
            IDispatcher dispatcher,
            IAccountConfigBridge accountConfigBridge,
            EventHandler getAllProviders,
            EventHandler addNewCloudProviderHandler,
            EventHandler addNewCustomPortalProviderHandler,
            EventHandler addNewOnPremProviderHandler,
            EventHandler addEndpointsHandler,
            EventHandler disableStoreByGACSHandler,
            EventHandler enableStoreByGACSHandler,
            EventHandler switchProvider,
            EventHandler createDummyProviderHandler,
            Action switchToUIForCloud,
            Action showManageStoresDialogCallback,
            ConcurrentDictionary<string, IAccountConfigRequestContext> map,
            IAppReceiverWrapper receiver,
            INativeMethodsWrapper nmw,
            IAccountMigrationController migrationController,
            Analytics.ICtxAnalytics analytics
            )
        {
            isTestInstance = true;
            AccountConfigController.browserFactory = factory;
            AccountConfigController.accConfigBridge = accountConfigBridge;
            // The accounts, switch-provider and dummy-provider handlers live on
            // AccountConfigCommon. GetAccounts, SendAction and SetAddressDiscoveredStoreUrlsV2
            // look them up there.
            AccountConfigLib.AccountConfigCommon.GetAccountsHandler += getAllProviders;
            AccountConfigController.AddNewCloudProviderHandler += addNewCloudProviderHandler;
            AccountConfigController.AddNewCustomPortalProviderHandler += addNewCustomPortalProviderHandler;
            AccountConfigController.AddNewOnPremProviderHandler += addNewOnPremProviderHandler;
            AccountConfigController.AddEndpointsHandler += addEndpointsHandler;
            AccountConfigController.DisableStoreByGACSHandler += disableStoreByGACSHandler;
            AccountConfigController.EnableStoreByGACSHandler += enableStoreByGACSHandler;
            AccountConfigLib.AccountConfigCommon.SwitchProviderHandler += switchProvider;
            AccountConfigLib.AccountConfigCommon.CreateDummyProviderHandler += createDummyProviderHandler;
            // showManageStoresDialogCallback backs ShowAccounts, and switchToUIForCloud backs
            // DoTryAgain.
            AccountConfigController.AccountsProviderHandler += showManageStoresDialogCallback;
            AccountConfigController.TryAgainProviderHandler += switchToUIForCloud;
            AccountConfigController.requestMap = map;
            AccountConfigController.Receiver = receiver;
            AccountConfigController.Dispatcher = dispatcher;
            AccountConfigController.NativeMethodsWrapper = nmw;
            // A fresh, empty dictionary on every call, discarding the sources of any earlier test.
            taskCompletionSources = new Dictionary<TaskCompletionSourceKeys, TaskCompletionSource<string>>();
            AccountConfigController.accountMigrationController = migrationController;
            AccountConfigController.ctxAnalytics = analytics;
        }


        /// <summary>
        /// Builds the controller and publishes it as the static instance. Outside tests it creates
        /// the browser factory, request map, Receiver and native wrappers, analytics and both
        /// migration controllers, and initialises the share-config SDK; in tests these come from
        /// SetTestPremise. accountInfo is static and replaced on each construction. IsShuttingDown
        /// is reset, so a controller built after a Dispose can serve discovery refreshes again.
        /// </summary>
        public AccountConfigController(IHostIndexControls wpfRoot, ICtxWebBrowser mainView, ICallsToJavascript mainView_comms)
        {
            Tracer.AccountConfig.Trace("Initializing accountConfig module...");

            if (!isTestInstance)
            {
                browserFactory = new CTXBrowserFactory();

                requestMap = new ConcurrentDictionary<String, IAccountConfigRequestContext>();
                Receiver = new AppReceiverWrapper();
                Dispatcher = CurrentDispatcherWrapper.Instance;
                NativeMethodsWrapper = new NativeMethodsWrapper();
                ctxAnalytics = Analytics.CtxAnalytics.GetAnalytics();
                accountMigrationController = new AccountMigration.AccountMigrationController(this, wpfRoot, ConfigUtils.GetAccountMigrationSettingStub(), AccountConfigController.ctxAnalytics);
                webToNativeAccountMigrationController = new GoNativeAccountMigrationController(this, wpfRoot, AccountConfigController.ctxAnalytics);
                ConfigUtils.CWAShareConfigSdkInit("");
            }
            accountInfo = new AccountInfo();
            hostIndexControl = wpfRoot;
            this.AccountConfigView = mainView;

            AccountDetails accountDetails = new AccountDetails();

            // A bridge left from an earlier instance or from SetTestPremise is reused. Dispose
            // nulls it, so a new one bound to this instance is created the next time.
            if (accConfigBridge == null)
            {
                accConfigBridge = new AccountConfigBridge(this, mainView_comms, accountDetails, hostIndexControl);
            }

            // Makes the bridge reachable from page script under the name accountConfigNative, on
            // the view just assigned above.
            AccountConfigView.SetJavaScriptObjectRepository(accConfigBridge, "accountConfigNative", true);

            IsShuttingDown = false;

            // The last constructed instance wins. GetInstance and ConfigureNewAccountWithoutUI use
            // this field.
            _instance = this;

            // The handler is kept in addStoreHandler so Dispose can pass the same delegate to
            // Unregister; an inline lambda with no stored reference could not be removed.
            EventManager.Register(
                new List<string> { "AddStore" },
                addStoreHandler = (s, e) =>
                {
                    AddStore(e);
                }
            );
        }

        /// <summary>This controller's AddStore handler, unregistered when it is disposed.</summary>
        private EventHandler addStoreHandler;

        /// <summary>
        /// Returns the last constructed controller, or null before any construction and after
        /// Dispose.
        /// </summary>
        public static IAccountConfigController GetInstance()
        {
            return _instance;
        }
        /// <summary>
        /// Marks storage ready before raising the event. Any ConfigureNewAccountWithoutUI call made
        /// from then on, including one made from a handler, adds at once instead of queueing.
        /// </summary>
        public void AccountConfigReady()
        {
            Tracer.AccountConfig.Trace("Account Config is initialized with storage");
            SentryCrashReporting.AddBreadCrumb("Account Config is initialized with storage", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
            IsAccountConfigReady = true;
            AccountConfigReadyEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts a silent store addition in the web layer and returns the fresh GUID that
        /// identifies it. The web layer answers through OnAddAccountWithoutUIComplete with the same
        /// id. serviceRecordId travels as storeID. When allowCredUi is false, the current view is
        /// left unchanged.
        /// </summary>
        public string AddAccountWithoutUI(String configURL, string configuredByAdmin, String serviceRecordId = null, bool isDiscoveredByEmail = false, String sourceAddress = "", bool allowCredUi = true)
        {
            Tracer.AccountConfig.Trace(configURL + " added without UI");
            String id = Guid.NewGuid().ToString();
            AddAccountWithoutUIParams addAccountWithoutUIParams = new AddAccountWithoutUIParams()
            {
                storeUrl = configURL,
                configuredByAdmin = configuredByAdmin,
                isDiscoveredByEmail = isDiscoveredByEmail,
                sourceAddress = sourceAddress,
                allowCredUi = allowCredUi,
                storeID = serviceRecordId
            };
            SentryCrashReporting.AddBreadCrumb("AddaccountwithoutUI invoked for " + configURL, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
            accConfigBridge.AddAccountWithoutUI(id, JsonConvert.SerializeObject(addAccountWithoutUIParams));
            if (allowCredUi)
            {
                hostIndexControl.CurrentView = Dazzle.BaseClassLibrary.View.AddAccountView;
            }
            return id;
        }

        /// <summary>
        /// CleanExit runs first, while requestMap and the bridge are still in place, so blocked
        /// callers are released with the abort message before the static references are cleared.
        /// IsShuttingDown stays true until a new controller is constructed.
        /// </summary>
        public void Dispose()
        {
            CleanExit();
            EventManager.Unregister("AddStore", addStoreHandler);
            Dispatcher = null;
            accConfigBridge = null;
            IsAccountConfigReady = false;
            accountMigrationController = null;
            webToNativeAccountMigrationController = null;
            AccountsProviderHandler = null;
            TryAgainProviderHandler = null;
            _instance = null;
        }

        /// <summary>
        /// Handles the web layer's answer to AddAccountWithoutUI. The response is a JSON object
        /// with status and payload; payload is reparsed from its text form, so it can arrive either
        /// as an object or as a string holding JSON. Status "0" is success and anything else is
        /// failure. On failure, payload carries errorCode, errorDescription and a nested payload
        /// whose storeURL is reported. Afterwards both migration controllers get the id and
        /// outcome, the account-migration one only when that feature is on.
        /// </summary>
        public void OnAddAccountWithoutUIComplete(string id, string response)
        {
            JObject responseObj = JObject.Parse(response);
            JObject payload = JObject.Parse(responseObj["payload"].ToString());
            bool accountAdditionSuccessful = false;
            if (responseObj["status"].ToObject<String>() == "0")
            {
                accountAdditionSuccessful = true;
                Tracer.AccountConfig.Trace("AddAccountWithoutUI was successful");
                // A missing isSelected counts as selected.
                bool accountSelected = payload["isSelected"]?.ToObject<bool>() ?? true;
                // Switches to AddAccountView only when the default view is not all-accounts and
                // the added account is selected, and never while the C2P view is showing. Example:
                // IsDefaultViewAllAccounts false, isSelected true and current view
                // AddAccountContainerView gives AddAccountView. With isSelected false the view
                // stays as it is.
                if (!(Config.IsDefaultViewAllAccounts || !accountSelected) && hostIndexControl.CurrentView != View.C2PView)
                {
                    hostIndexControl.CurrentView = View.AddAccountView;
                }
            }
            else
            {
                Tracer.AccountConfig.Trace("AddAccountWithoutUI was unsuccessful");
                JObject accDetails = JObject.Parse(payload["payload"].ToString());
                String storeUrl = accDetails["storeURL"].ToObject<String>();
                Tracer.AccountConfig.Error("Error code:" + payload["errorCode"].ToObject<String>() + "Error Message: " + payload["errorDescription"].ToObject<String>() + "store url:" + accDetails["storeURL"].ToObject<String>());
                OnAddAccountWithoutUIError?.Invoke(null, new AddAccountWithoutUIErrorEventArgs() { StoreUrl = storeUrl });
                this.hostIndexControl.CurrentView = View.AddAccountStatusView;
            }

            if (Dazzle.Config.AccountMigrationEnabled)
            {
                AccountMigrationController.onAddAccountWithoutUiComplete?.Invoke(this,
                new AccountMigration.AddAccountStatus { requestId = id, isSuccess = accountAdditionSuccessful });
            }

            WebToNativeAccountMigrationController.onAddAccountWithoutUiComplete?.Invoke(this,
                new WebToNativeAddAccountStatus { requestId = id, isSuccess = accountAdditionSuccessful });
        }

        public Dictionary<String, String> GetAccountConfigInitData()
        {
            // Settings handed to the web UI at start-up, all as strings. Non-string settings go
            // through ToString. A null install metadata header becomes an empty string, so that
            // entry is always present.
            Dictionary<String, String> initData = new Dictionary<string, string>
            {
                { "locale", Config.Locale },
                { "isHttpAllowed", Config.IsHttpAllowed.ToString() },
                { "debugMode", Config.DebugMode.ToString() },
                { "allowCustomPortalConfig", Config.CustomPortalEnabled.ToString() },
                { "allowAppConfigStaging", Config.AppConfigStagingEnabled.ToString() },
                { "brandingName", ConfigUtils.GetBrandName() },
                { "brandingType", ConfigUtils.GetBrandingType().ToString() },
                { "appConfigEnabled", Config.GlobalAppConfigEnabled.ToString() },
                { "isUnifiedAuthenticationEnabled", Config.IsUnifiedAuthenticationEnabled.ToString() },
                { "isAuthenticatedGlobalAppConfigServiceEnabled", Config.IsAuthenticatedGlobalAppConfigServiceEnabled.ToString() },
                { "clientVersion", Config.Version },
                { "osVersion", Config.detailedWinVersion },
                { "installedPluginsInfo", InstalledGacsPluginInfo.GetInstalledGacsPluginInfo() },
                // needed for v2 GACS endpoints
                { "clientId", Config.ClientId },
                // needed by v1.0 GACS endpoints
                { "clientInstallMetadata", GacsRegistryUtility.GetInstallMetadataHeaderValue() ?? string.Empty },
                { "isSingleStoreHybridGACSEnabled", Config.IsSingleStoreHybridGACSSupportEnabled.ToString() },
                { "gacsDevelopUrl", Config.GACSDevelopmentUrl.ToString() },
                { "gacsDiscoveryRegion", Config.GACSDiscoveryRegion.ToString() },
                { "appconfigGetDiscoveryDocumentEnabled", Config.IsCommonGacsLibraryFlowEnabled.ToString() }
            };
            return initData;
        }

        /// <summary>
        /// Handler for the AddStore event registered in the constructor. The args must be
        /// AddStoreArgs whose storeType maps to the cloud or on-premises flow. A wrong args type or
        /// any other store type throws inside the try and is only logged, so the requester gets no
        /// callback. The callback from the args is passed on; when it is null, each flow falls back
        /// to its bridge completion method.
        /// </summary>
        public void AddStore(EventArgs eventArgs)
        {
            try
            {
                AddStoreArgs args = (AddStoreArgs) eventArgs;
                Tracer.AccountConfig.Trace("adding store from source: " + args.source);
                var storeTypeToProviderMap =
                    new Dictionary<ProviderType, Action<String, String, Action<String, String>>>
                    {
                        { ProviderType.StoreFlowEnumLib_CLOUD, StartCloudStoreFlow },
                        { ProviderType.StoreFlowEnumLib_ONPREM, StartOnPremStoreFlow }
                    };
                // For requests from CEB, an off-screen window is first switched to AddAccountView
                // and then restored without being brought on top. A window that is already on
                // screen keeps its view.
                if (args.source == "CEB")
                {
                    if (hostIndexControl.WindowVisibilityState?.IsOnScreen == false)
                    {
                        hostIndexControl.CurrentView = View.AddAccountView;
                    }
                    hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CEB");
                }
                storeTypeToProviderMap[(ProviderType)args.storeType](args.requestId, args.storeInfo, args.callback!);
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Error("Failed to add store: " + ex.Message);
            }
        }

        /// <summary>
        /// Order matters here. The host records the current view before the bridge starts the flow
        /// and the container view replaces it, so the view that is preserved is the one shown
        /// before the flow started.
        /// </summary>
        public void StartAddAccountFlow()
        {
            SentryCrashReporting.AddBreadCrumb(
            $"Rendering New Add Account View with " +
            $"AllowAddStore={Config.AllowAddStore} and CustomPortalEnabled= {Config.CustomPortalEnabled}",
            "SelfService",
            SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
            Tracer.AccountConfig.Trace("Start Addaccount flow inside account config");
            Tracer.AccountConfig.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " AddAccount flow started");
            hostIndexControl.PreserveViewBeforeAddAccount();
            accConfigBridge.startAddAccountFlow();
            this.hostIndexControl.CurrentView = View.AddAccountContainerView;
        }

        /// <summary>
        /// The exact, case-sensitive name "webui" is handled natively by showing the CEB host view.
        /// Any other name goes to the web layer through the bridge, and is dropped when the bridge
        /// is null after Dispose.
        /// </summary>
        public void SwitchView(String viewName)
        {
            Tracer.AccountConfig.Trace("SwitchView called on webmodules to " + viewName);
            if (viewName == "webui")
            {
                Tracer.AccountConfig.Trace("Switching the view to WebUI");
                if (hostIndexControl != null)
                {
                    hostIndexControl.CurrentView = View.CEBHostView;
                }
            }
            else
            {
                accConfigBridge?.switchView(viewName);
            }
        }

        /// <summary>
        /// Fetches accounts on a pool thread and returns at once. AccountsPopulated is passed as
        /// the callback, and calling it with the id forwards the list to the bridge. With no
        /// subscriber on AccountConfigCommon.GetAccountsHandler, nothing is sent back.
        /// </summary>
        public void GetAccounts(String id)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace("GetAccounts called with id " + id);
                    AccountConfigLib.AccountConfigCommon.GetAccountsHandler?.Invoke(this, new GetAccountsEventArgs()
                    {
                        Id = id,
                        Callback = AccountsPopulated
                    });
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error($"Exception occurred in GetAccounts: {ex} ");
                    SentryCrashReporting.AddBreadCrumb("Exception occurred in GetAccounts " + ex.Message, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    // taskCompletionSources is null outside tests, so the ?. makes this a no-op
                    // there.
                    taskCompletionSources?[TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Completes the GETACCOUNTS test source on success. An exception from the bridge faults
        /// that source instead.
        /// </summary>
        public void AccountsPopulated(String id, String accountsList)
        {
            try
            {
                Tracer.AccountConfig.Trace("onGetAccountsComplete being invoked for id " + id + ", response " + accountsList);
                accConfigBridge.onGetAccountsComplete(id, accountsList);
                taskCompletionSources?[TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetResult("AccountsPopulated");
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Error($"Exception occurred in AccountsPopulated  {ex} ");
                SentryCrashReporting.AddBreadCrumb("Exception occurred in AccountsPopulated", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                taskCompletionSources?[TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetException(ex);
            }
        }

        /// <summary>
        /// Restores the host window on the calling thread, then does the rest on a pool thread and
        /// returns before that work finishes. The JSON maps onto StartCloudStoreFlowParams. A parse
        /// failure or any later exception is logged and, in tests, faults the CLOUDFLOW source.
        /// AllowCredUi defaults to true when absent, and the completion callback defaults to the
        /// bridge's onCloudStoreComplete.
        /// </summary>
        public void StartCloudStoreFlow(String id, String paramsJson, Action<string, string> callback = null)
        {
            hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CWA");
            Task.Run(() =>
            {
                try
                {
                    var paramsJObject = JsonConvert.DeserializeObject<StartCloudStoreFlowParams>(paramsJson);
                    Tracer.AccountConfig.Trace("StartCloudStoreFlow called with id " + id + " and params " + paramsJson);
                    string discoveryInfo = string.Empty;
                    // DiscoveryDocument is optional. Without endpoints or without that key, an
                    // empty string is written as the discovery info.
                    if (paramsJObject.EndpointsInfo != null)
                        discoveryInfo = paramsJObject.EndpointsInfo.ContainsKey("DiscoveryDocument") ? paramsJObject.EndpointsInfo["DiscoveryDocument"] : string.Empty;
                    // In the common GACS library flow, client handles are registered instead of
                    // writing the discovery response. One is stored under the service record id
                    // from EndpointsInfo using the gacsClientHandle property, and one under the
                    // normalized user input using gacsClientHandleForUserInput. Each is skipped
                    // when its key is blank.
                    if (Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        paramsJObject.EndpointsInfo.TryGetValue("serviceRecordId", out string serviceRecordId);
                        if (!string.IsNullOrWhiteSpace(serviceRecordId))
                            SaveGacsHandle(serviceRecordId, JObject.Parse(paramsJson));
                        if (!string.IsNullOrWhiteSpace(paramsJObject.UserInput))
                            SaveGacsHandle(NormalizeUrl(paramsJObject.UserInput), JObject.Parse(paramsJson), "gacsClientHandleForUserInput");
                    }
                    else
                    {
                        GacsHandler.WriteGacsDiscoveryResponse(paramsJObject.GacsDiscoveryInfo, discoveryInfo);
                    }
                    AddNewCloudProviderHandler?.Invoke(this, new AddNewCloudProviderEventArgs()
                    {
                        Id = id,
                        DiscoveryEndpointsJson = paramsJObject.EndpointsInfo,
                        RoamingAccountsEndpointsJson = paramsJObject.ParsedAccountsXML,
                        RawRoamingAccountsResponse = paramsJObject.RawAccountsXML,
                        IdpClientConfig = paramsJObject.IdpClientConfig,
                        Digest = paramsJObject.Digest,
                        FTUUrl = paramsJObject.UserInput,
                        GACSSettingsEndpointsJson = paramsJObject.GacsSettingsEndpoints,
                        Callback = callback ?? accConfigBridge.onCloudStoreComplete,
                        ConfiguredByAdmin = paramsJObject.configuredByAdmin,
                        GACSStoreAllowType = paramsJObject.gacsStoreAllowType,
                        AllowCredUi = paramsJObject.AllowCredUi ?? true
                    });
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.CLOUDFLOW]?.TrySetResult("StartCloudStoreFlow");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartCloudStoreFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartCloudStoreFlow " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.CLOUDFLOW]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Uses the same threading and callback defaults as StartCloudStoreFlow but reads the
        /// parameters from a raw JObject. Each field is looked up with ?., so a missing field
        /// becomes null, and allowCredUi defaults to true. Exceptions fault the ONPREMFLOW test
        /// source.
        /// </summary>
        public void StartOnPremStoreFlow(String id, String paramsJson, Action<string, string> callback = null)
        {
            hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CWA");
            Task.Run(() =>
            {
                try
                {
                    var paramsJObject = JObject.Parse(paramsJson);
                    Tracer.AccountConfig.Trace("StartOnPremStoreFlow called with id " + id + " and params " + paramsJson);
                    if (Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        string userInputUrlStr = paramsJObject["userInputUrl"]?.ToString();

                        if (!string.IsNullOrWhiteSpace(userInputUrlStr))
                        {
                            // Both calls use the same normalized URL as the registry key; they
                            // differ only in which params property supplies the handle.
                            SaveGacsHandle(NormalizeUrl(userInputUrlStr), paramsJObject, "gacsClientHandleForStore");
                            SaveGacsHandle(NormalizeUrl(userInputUrlStr), paramsJObject, "gacsClientHandleForUserInput");
                        }
                    }
                    else
                    {
                        // gacsDiscoveryInfo and DiscoveryDocument may each be null when they are
                        // missing from the params.
                        var gacsDiscoveryInfo = paramsJObject["gacsDiscoveryInfo"]?.ToObject<GacsDiscoveryModel>();
                        string discoveryInfo = paramsJObject["endpointsInfo"]?["DiscoveryDocument"]?.ToString();
                        GacsHandler.WriteGacsDiscoveryResponse(gacsDiscoveryInfo, discoveryInfo);
                    }

                    AddNewOnPremProviderEventArgs addNewOnPremProviderEventArgs = new AddNewOnPremProviderEventArgs
                    {
                        Id = id,
                        DiscoveryEndpointsJson = paramsJObject["endpointsInfo"]?.ToObject<IDictionary<string, string>>(),
                        RoamingAccountsEndpointsJson = paramsJObject["parsedAccountsXML"]?.ToObject<RoamingAccountsEndpoints>(),
                        RawRoamingAccountsResponse = paramsJObject["rawAccountsXML"]?.ToString(),
                        StoreType = paramsJObject["storeType"]?.ToString(),
                        FtuUrl = paramsJObject["userInputUrl"]?.ToString(),
                        Callback = callback ?? accConfigBridge.onOnPremStoreComplete,
                        AllowCredUi = paramsJObject["allowCredUi"]?.ToObject<bool>() ?? true,
                        GACSSettingsEndpoints = paramsJObject["gacsSettingsEndpoints"]?.ToObject<GacsSettingsEndPoints>(),
                        GACSStoreAllowType = paramsJObject["storeAdditionAllowType"]?.ToString()
                    };

                    AddNewOnPremProviderHandler?.Invoke(this, addNewOnPremProviderEventArgs);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.ONPREMFLOW]?.TrySetResult("StartOnPremStoreFlow");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartOnPremStoreFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartOnPremStoreFlow" + ex.Message, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.ONPREMFLOW]?.TrySetException(ex);
                }
            });
        }
        internal static string NormalizeUrl(string url)
        {
            // Ensure scheme
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }
            // Trim trailing slash
            url = url.TrimEnd('/');
            
            // Handle trailing query string, e.g. https://address/Obrotro/examplestore?something=value
            var match = Regex.Match(url, @"^(https?://[^?]+?)/?(\?(.+))$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                string baseUrl = match.Groups[1].Value;
                string query = match.Groups[3].Value;
                return $"{baseUrl}/Obrotro/{query}/Discovery";
            }
            
            // Check if it ends with /Obrotro/{anything}/Discovery
            if (Regex.IsMatch(url, @"/Obrotro/[^/]+/Discovery$", RegexOptions.IgnoreCase))
            {
                return url;
            }
            
            // Check if it ends with /Obrotro/{anything}
            if (Regex.IsMatch(url, @"/Obrotro/[^/]+$", RegexOptions.IgnoreCase))
            {
                url += "/Discovery";
            }
            else
            {
                // Doesn’t end with /Obrotro/{anything}
                url += "/Obrotro/Store/Discovery";
            }
            
            return url;
        }

        /// <summary>
        /// Hands a store URL or email to the Receiver process for configuration and returns before
        /// that finishes. The request id is added to PreservedRequestId before ConfigureCR, so
        /// HandleConfigCRResponse can find it when Receiver reports a status. In tests, LEGACYFLOW
        /// completes once ConfigureCR has been called, not when Receiver finishes.
        /// </summary>
        public void StartLegacyStoreFlow(String id, String paramsJson)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace($"StartLegacyStoreFlow[{id}] invoked with params : {paramsJson}");
                    var paramsJObject = JsonConvert.DeserializeObject<StartLegacyStoreFlowParams>(paramsJson);

                    if (Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        // Under the common GACS flow, the handle is stored under the normalized
                        // URL. Otherwise the discovery response is written against the raw URL.
                        if (paramsJObject?.Url is not null && !string.IsNullOrWhiteSpace(paramsJObject.Url))
                        {
                            SaveGacsHandle(NormalizeUrl(paramsJObject.Url), JObject.Parse(paramsJson));
                        }
                    }
                    else
                    {
                        GacsHandler.WriteGacsDiscoveryResponse(paramsJObject?.GacsDiscoveryInfo, paramsJObject?.Url);
                    }

                    String accUrl = paramsJObject.Url;
                    String type = paramsJObject.Type;
                    bool isStoreFront = paramsJObject.IsStoreFront;
                    ConfigType configType = ConfigType.StoreURL;
                    var gacsEndpoints = paramsJObject?.GacsSettingsEndpoints;
                    var gacsStoreAllowType = paramsJObject?.GacsStoreAllowType;
                    var publicGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(gacsEndpoints?.publicEndPoint?.url);
                    var privateGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(gacsEndpoints?.privateEndPoint?.url);
                    var configuredByAdmin = paramsJObject?.ConfiguredByAdmin;
                    bool hideStore = false;
                    // An admin-configured store is hidden only when the feature flag is on and
                    // configuredByAdmin is one of true, ADM, GPFX or CLI, compared
                    // case-insensitively. Any other value, such as false, leaves the store
                    // visible.
                    if (!string.IsNullOrWhiteSpace(configuredByAdmin) && Dazzle.Config.AddHiddenStoresConfiguredByAdmin)
                    {
                        hideStore = configuredByAdmin.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                            configuredByAdmin.Equals("ADM", StringComparison.OrdinalIgnoreCase) ||
                            configuredByAdmin.Equals("GPFX", StringComparison.OrdinalIgnoreCase) ||
                            configuredByAdmin.Equals("CLI", StringComparison.OrdinalIgnoreCase);
                    }

                    // The type maps case-insensitively to a ConfigType. An unknown or missing type
                    // keeps the StoreURL default set above.
                    if (string.Equals(type, "url", StringComparison.OrdinalIgnoreCase))
                        configType = ConfigType.URL;
                    else if (string.Equals(type, "StoreURLWithoutCertValidation", StringComparison.OrdinalIgnoreCase))
                        configType = ConfigType.StoreURLWithoutCertValidation;
                    else if (string.Equals(type, "email", StringComparison.OrdinalIgnoreCase))
                        configType = ConfigType.Email;
                    
                    SentryCrashReporting.AddBreadCrumb($"Starting Legacy store flow for {accUrl} with ConfigType {configType}",
                        "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);

                    Tracer.AccountConfig.Trace("StartLegacyStoreFlow called with id : " + id + " for account: " + accUrl);
                    this.PreservedRequestId.Add(id);

                    // Email configurations skip the GACS pre-auth step. Settings are fetched only
                    // when a public endpoint is known, but endpoints are registered even when both
                    // are empty. Exceptions here are logged, and the Receiver call below still
                    // happens.
                    if (Dazzle.Config.IsAuthenticatedGlobalAppConfigServiceEnabled && configType != ConfigType.Email)
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(publicGacsSettingsEndpoint))
                            {
                                GacsHandler.FetchV2PreAuthSettingsForOnPremUrl(accUrl, publicGacsSettingsEndpoint, isStoreFront);
                            }
                            AddEndpointsHandler?.Invoke(this, new AddEndpointsEventArgs()
                            {
                                PublicGACSEndpoint = publicGacsSettingsEndpoint,
                                PrivateGACSEndpoint = privateGacsSettingsEndpoint,
                                FtuUrl = accUrl,
                                DiscoveryUrl = "",
                                AccountId = "",
                                GACSStoreAllowType = gacsStoreAllowType
                            });
                        }
                        catch (Exception ex)
                        {
                            Tracer.AccountConfig.Error($"Exception occurred while fetching preauth settings for onprem: {ex} ");
                        }
                    }

                    // Lets the first process named Receiver bring a window to the foreground,
                    // which Windows otherwise restricts. When no such process runs, this step is
                    // skipped.
                    var processes = Process.GetProcessesByName("Receiver");
                    if (processes != null && processes.Length > 0)
                    {
                        Receiver.AllowSetForegroundWindow(processes[0].Id);
                    }
                    // The ConfigType value is ORed into one flags integer together with the
                    // skip-focus flag, so the two must occupy different bits. The window handle
                    // goes as a 32-bit int and is zero if OnMainWindowLoaded has not run.
                    Receiver.ConfigureCR(accUrl, (int)LegacyStoreFlags.LEGACYSTORE_FLAGS_SKIPFOCUSSETTING | (int)configType, WpfWindowHandle.ToInt32(), id, hideStore);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("StartLegacyFlow");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occurred in StartLegacyStoreFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occurred in StartLegacyStoreFlow " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. The yes/no answer sits in the payload's
        /// status field, while the callback itself is always a success response, so the web side
        /// must read the payload to learn the answer.
        /// </summary>
        public void ShouldAddAccountProceed(String id, String paramsJson)
        {
            bool status = Dazzle.BrowserLauncher.CtxBrowserHelper.CanAccountAdditionProceed(paramsJson);
            var payload = new ShouldAddAccountProceedCallbackPayload
            {
                status = status
            };
            string callbackJson = JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(payload));
            accConfigBridge.onShouldAddAccountProceedComplete(id, callbackJson);
        }

        /// <summary>
        /// Copies the id of a GACS client handle from the params into GacsHandleRegistry under key.
        /// HasValues is true only for a JSON object or array with children, so a missing property,
        /// a plain string or an empty {} is only logged. A handle object without an id stores a
        /// null string.
        /// </summary>
        private void SaveGacsHandle(string key, JObject paramsJObject, string gacsClientHandleKey = "gacsClientHandle")
        {
            var handleToken = paramsJObject[gacsClientHandleKey];
            if (handleToken != null && handleToken.HasValues)
            {
                string gacsClientHandleString = handleToken["id"]?.ToString();
                Tracer.AccountConfig.Trace("Extracted GACS client handle string: " + gacsClientHandleString + " for: " + key);
                AccountConfig.GACS.GacsHandleRegistry.SetGacsHandle(key, gacsClientHandleString);
            }
            else
            {
                Tracer.AccountConfig.Trace("No gacsClientHandle found in paramsJson for: " + key);
            }
        }

        /// <summary>
        /// Raises AddNewCustomPortalProviderHandler on a pool thread for a custom portal store that
        /// is always marked selected. The GACS handle is registered under storeUrl exactly as
        /// given, without NormalizeUrl. Exceptions fault the CUSTOMPORTAL test source.
        /// </summary>
        public void StartCustomPortalFlow(String id, String jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    var paramsJson = JsonConvert.DeserializeObject<CustomPortalFlowParams>(jsonParams);
                    Tracer.AccountConfig.Trace("StartCustomPortalFlow called with id " + id + " and params " + jsonParams);
                    if (Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        if (!string.IsNullOrWhiteSpace(paramsJson.storeUrl) )
                        {
                            SaveGacsHandle(paramsJson.storeUrl, JObject.Parse(jsonParams));
                        }
                    }
                    else
                    {
                        GacsHandler.WriteGacsDiscoveryResponse(paramsJson?.GacsDiscoveryInfo, paramsJson?.storeUrl);
                    }
                    AddNewCustomPortalProviderHandler?.Invoke(this, new AddNewCustomPortalProviderEventArgs()
                    {
                        Id = id,
                        Url = paramsJson.storeUrl,
                        gacsSettingsEndPoints = paramsJson.gacsSettingsEndPoints,
                        FTUUrl = paramsJson.userInput,
                        configuredByAdmin = paramsJson.configuredByAdmin,
                        isSelected = true,
                        GACSStoreAllowType = paramsJson.gacsStoreAllowType,
                        storeID = paramsJson.storeID
                    });
                    SentryCrashReporting.AddBreadCrumb("Adding Custom Portal store for " + paramsJson.storeUrl, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.CUSTOMPORTAL]?.TrySetResult("StartCustomPortalFlow");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartCustomPortalFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartCustomPortalFlow " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.CUSTOMPORTAL]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Certificate common name for an SSL failure. HandleConfigCRResponse puts it into the
        /// failure payload and then resets it to empty, so each value is reported at most once.
        /// </summary>
        public static string certCommonName = String.Empty;

        /// <summary>
        /// Set by CleanExit and cleared by the constructor. While it is set, StartDiscoveryRefresh
        /// returns an abort error instead of waiting.
        /// </summary>
        public static bool IsShuttingDown = false;

        /// <summary>
        /// Receives Receiver's final status for a legacy request and handles it on a pool thread.
        /// The id is removed from PreservedRequestId, and a blank id ends the work with nothing
        /// sent to the bridge. Otherwise the status chooses the payload sent through
        /// onLegacyStoreComplete: 0 picks or lists accounts, 11 reports success with no accounts,
        /// 14 reports an SSL failure with the certificate name, and any other value is a failure
        /// carrying that status.
        /// </summary>
        public void HandleConfigCRResponse(int errorStatus, String requestID)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace($"HandleConfigCRResponse called by Receiver" + " errorStatus : " + errorStatus);
                    SentryCrashReporting.AddBreadCrumb($"HandleConfigCRResponse called by Receiver" + " errorStatus : " + errorStatus, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);

                    AccountConfigCallbackResponse response = null;

                    // remove 'requestID' here
                    var id = requestID;
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        this.PreservedRequestId.Remove(id);
                    }

                    if (String.IsNullOrWhiteSpace(id))
                    {
                        Tracer.AccountConfig.Error("No preserved requestID found for status from Receiver : " + errorStatus.ToString());
                        Tracer.AccountConfig.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Request flow  failed due No preserved requestID found for status from Receiver: " + ((ErrorStatus)errorStatus).ToUserString());
                        if (taskCompletionSources != null)
                            taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("requestIdMissing");

                        return;
                    }

                    // Account picking can block this pool thread while PerformGACSDiscovery waits
                    // for the web layer.
                    if (errorStatus == 0 /* CONFIGURE_DONE */)
                    {
                        response = PickAndAddAccountFromAccountsList();
                    }
                    else if (errorStatus == 11 /* CONFIGURE_USER_CANCEL */)
                    {
                        // A cancel still counts as success, with an empty account list, and the
                        // window is restored.
                        response = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload
                        {
                            accounts = new List<Account>()
                        });
                        Receiver.SendNotificationToClients();
                        hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CWA");
                    }
                    else if (errorStatus == 14 /* CONFIGURE_SSL_ERROR */)
                    {
                        Tracer.AccountConfig.Trace("Common Name of Certificate is : {0}", certCommonName);
                        Tracer.AccountConfig.AOLogUserActivityWarning(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Certificate Warning - Common Name of Certificate is: " + certCommonName);
                        response = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(errorStatus, "AppReceiver returned error " + ((ErrorStatus)errorStatus).ToString(), certCommonName);
                        certCommonName = string.Empty;
                    }
                    else
                    {
                        Tracer.AccountConfig.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Request flow failed due to an error: " + ((ErrorStatus)errorStatus).ToUserString());
                        response = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(errorStatus, "AppReceiver returned error " + ((ErrorStatus)errorStatus).ToString(), "");
                    }

                    string callbackJson = JsonConvert.SerializeObject(response);
                    Tracer.AccountConfig.Trace("onLegacyStoreComplete being invoked for id " + id + ", response " + callbackJson);
                    accConfigBridge.onLegacyStoreComplete(id, callbackJson);

                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("LegacyFlowComplete");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartCustomPortalFlow: " + ex.ToString() + " ");
                    Tracer.AccountConfig.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Request failed due to an error: " + ex.Message);
                    SentryCrashReporting.AddBreadCrumb("Exception occured in HandleConfigCRResponse " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Replaces, rather than merges, the shared accountInfo with what Receiver sent, then
        /// updates SelectedAccount from it. PickAndAddAccountFromAccountsList and
        /// AddSelectedAccount later work from this state.
        /// </summary>
        public void ProcessAccountInfoFromReceiver(string accInfo)
        {
            Tracer.AccountConfig.Trace("ProcessAccountInfoFromReceiver " + accInfo);
            accountInfo.ClearAccountInfo();
            accountInfo.HandleAccountInfo(accInfo);
            SelectedAccount = accountInfo.GetSelectedAccountId();
        }

        /// <summary>
        /// Finishes a legacy flow with the account chosen in the UI, on a pool thread. A blank
        /// ctxAccountId makes Receiver clear credentials and cancels its configuration. Otherwise
        /// the account is trusted, after optionally registering GACS endpoints for it. Both paths
        /// report success with a null payload, restore the window and complete the LEGACYFLOW test
        /// source.
        /// </summary>
        public void AddSelectedAccount(String requestId, String jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    var paramsJObject = JsonConvert.DeserializeObject<AddSelectedStoreParams>(jsonParams);
                    string ctxAccountId = paramsJObject.ctxAccountId;
                    var publicGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(paramsJObject?.gacsSettingsEndPoints?.publicEndPoint?.url);
                    var privateGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(paramsJObject?.gacsSettingsEndPoints?.privateEndPoint?.url);
                    var gacsStoreAllowType = paramsJObject?.gacsStoreAllowType;
                    Tracer.AccountConfig.Trace("AddSelectedAccount[" + requestId + "] invoked with param ctxAccountId : " + ctxAccountId);
                    // Here the handle key is the discovery address from GacsDiscoveryInfo.
                    if (Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                    {
                        string discoveryUrl = paramsJObject?.GacsDiscoveryInfo?.Address;
                        if (!string.IsNullOrWhiteSpace(discoveryUrl))
                        {
                            SaveGacsHandle(discoveryUrl, JObject.Parse(jsonParams));
                        }
                    }
                    else
                    {
                        GacsHandler.WriteGacsDiscoveryResponse(paramsJObject?.GacsDiscoveryInfo, paramsJObject?.GacsDiscoveryInfo?.Address);
                    }
                    if (String.IsNullOrWhiteSpace(ctxAccountId))
                    {
                        this.InformReceiverToClearCreds();
                    }
                    else
                    {
                        try
                        {
                            if (Dazzle.Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                            {
                                // The chosen account must be in the discovered list loaded by
                                // ProcessAccountInfoFromReceiver. If it is not found, no endpoints
                                // are registered, but the account is still trusted below.
                                var account = accountInfo.GetDiscoveredAccountList().Find(account => account.ctxAccountId == ctxAccountId);
                                if (account != null)
                                {
                                    AddEndpointsHandler?.Invoke(this, new AddEndpointsEventArgs()
                                    {
                                        PublicGACSEndpoint = publicGacsSettingsEndpoint,
                                        PrivateGACSEndpoint = privateGacsSettingsEndpoint,
                                        FtuUrl = account.ftuURL,
                                        DiscoveryUrl = account.storeURL,
                                        AccountId = account.ctxAccountId,
                                        GACSStoreAllowType = gacsStoreAllowType
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.AccountConfig.Error($"Exception occured in while performing discovery for selected on prem account: {ex} ");
                        }

                        Receiver.TrustAccount(ctxAccountId, retain: true);
                    }

                    accConfigBridge.onAddSelectedAccountComplete(requestId, JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(null)));
                    hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CWA");

                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("AddSelectedAccount");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in AddSelectedAccount: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in AddSelectedAccount " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Relays the outcome of a custom portal addition to the web layer. On success, the web UI
        /// view is shown unless authenticated GACS is enabled and the store is not selected. The
        /// notification to Receiver's clients runs on a pool thread and is not awaited, so it may
        /// finish after onCustomPortalComplete. A failure response is forwarded unchanged and
        /// leaves the view as it is.
        /// </summary>
        public void StartCustomPortalFlowCallback(object sender, EventArgs e)
        {
            String id = ((AddNewCustomPortalProviderEventArgs)e).Id;
            AccountConfigCallbackResponse response = ((AddNewCustomPortalProviderEventArgs)e).CallbackResponse;
            bool isSelected = ((AddNewCustomPortalProviderEventArgs)e).isSelected;
            if (response.status == ResponseStatusEnum.Success)
            {
                if (!Dazzle.Config.IsAuthenticatedGlobalAppConfigServiceEnabled || isSelected)
                {
                    hostIndexControl.CurrentView = View.WebUIView;
                }
            }

            string callbackJson = JsonConvert.SerializeObject(response);
            Tracer.AccountConfig.Trace("onCustomPortalComplete being invoked for id " + id + ", response " + callbackJson);
            Task.Run(() =>
            {
                Receiver.SendNotificationToClients();

            });
            accConfigBridge.onCustomPortalComplete(id, callbackJson);
        }

        /// <summary>
        /// The id is treated as a store id for a switch through
        /// AccountConfigCommon.SwitchProviderHandler.
        /// </summary>
        public void SendAction(String id)
        {
            Tracer.AccountConfig.Trace("SendAction called with id " + id);
            AccountConfigLib.AccountConfigCommon.SwitchProviderHandler?.Invoke(this, new SwitchStoreArgs { switchUsingStoreId = id });
        }

        /// <summary>
        /// Converts a Unix millisecond timestamp string to local time and forwards it as one of two
        /// named events. Int64.Parse throws for a non-numeric timestamp, and nothing here catches
        /// it. Unknown event names are only traced.
        /// </summary>
        public void PerformanceMeasure(string eventName, string PerfTimeStamp)
        {
            Tracer.AccountConfig.Trace($"PerformanceMeasure called with eventName {eventName} {PerfTimeStamp} ");
            DateTime eventStartTime = DateTimeOffset.FromUnixTimeMilliseconds(Int64.Parse(PerfTimeStamp)).UtcDateTime.ToLocalTime();

            switch (eventName)
            {
                case "AddAccountForm_Rendered":
                    EventManager.SendEvent("AddAccountWindowDisplayed", this, new AddAccountWindowDisplayedEventArgs(eventStartTime));
                    Tracer.AccountConfig.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": AddAccountWindowDisplayed event fired");
                    break;
                case "AddAccountFlow_Started":
                    EventManager.SendEvent("AddAccountFlowStarted", this, new AddAccountFlowStartedEventArgs(eventStartTime));
                    Tracer.AccountConfig.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": AddAccountFlowStarted event fired");
                    break;
                default:
                    Tracer.AccountConfig.Trace("Event Name " + eventName + " is not part of constants defined in EventManager");
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no callback is attached, which is the case after Dispose.
        /// </summary>
        public void ShowAccounts()
        {
            Tracer.AccountConfig.Trace("ShowAccounts called ");
            AccountsProviderHandler?.Invoke();
        }

        /// <summary>
        /// Does nothing when no callback is attached, which is the case after Dispose.
        /// </summary>
        public void DoTryAgain()
        {
            Tracer.AccountConfig.Trace("DoTryAgain called ");
            TryAgainProviderHandler?.Invoke();
        }

        public void CloseAddAccountView()
        {
            Tracer.AccountConfig.Trace("CloseAddAccountView called");
            this.hostIndexControl.HandleCloseOnAddAccount();
        }

        /// <summary>
        /// Asks the web layer to refresh a discovery document and blocks the calling thread until
        /// OnDiscoveryRefreshComplete supplies the answer for the same id, or CleanExit aborts it.
        /// During shutdown it returns at once with status Error and a payload that is itself a JSON
        /// string holding errorCode 100 and the abort text. A context supplied in the args is used;
        /// otherwise a new one is made. After an abort, the returned text is the plain CleanExit
        /// message.
        /// </summary>
        public string StartDiscoveryRefresh(object sender, EventArgs e)
        {
            if (IsShuttingDown)
            {
                var errObject = new Dictionary<string, object>
                {
                    { "errorCode", 100 },
                    { "errorDescription", ACCOUNTCONFIG_REQUEST_ABORTED }
                };
                var errorCallback = new Dictionary<string, object>
                {
                    { "status", Accounts.ResponseStatusEnum.Error },
                    { "payload", JsonConvert.SerializeObject(errObject) }
                };
                return JsonConvert.SerializeObject(errorCallback);
            }
            IAccountConfigRequestContext reqContext = ((GetRefreshDiscoveryDocEventArgs)e).ReqContext;
            if (reqContext == null)
            {
                reqContext = new AccountConfigRequestContext(true);
            }
            IAccountConfigRequestContext myReq = reqContext;

            // The context is registered before the bridge call, so even an early reply finds it in
            // requestMap.
            requestMap.TryAdd(((GetRefreshDiscoveryDocEventArgs)e).Id, myReq);
            var id = ((GetRefreshDiscoveryDocEventArgs)e).Id;
            var discoveryUrl = ((GetRefreshDiscoveryDocEventArgs)e).DiscoveryUrl;
            var allowCredUi = ((GetRefreshDiscoveryDocEventArgs)e).AllowCredUi;
            Tracer.AccountConfig.Trace($"StartDiscoveryRefresh being invoked for id {id}, discoveryUrl {discoveryUrl}, allowCredUi {allowCredUi}");
            accConfigBridge.startDiscoveryRefresh(id, discoveryUrl, allowCredUi.ToString());

            myReq.WaitForResponse();
            return myReq.Response;
        }

        public void OnDiscoveryRefreshComplete(String id, String response)
        {
            Tracer.AccountConfig.Trace("Refresh discovery doc response received for the  Id : " + id);
            this.SetResponse(id, response);
        }

        /// <summary>
        /// Runs GACS discovery synchronously through the web layer. It registers a context under
        /// id, sends the address, and blocks until OnPerformGACSDiscoveryComplete answers.
        /// transactionId falls back to id when blank. Status 0 returns the payload; any other
        /// status, a parse failure or an exception gives null. An abort by CleanExit delivers plain
        /// text that is not JSON, so deserialization throws and the method returns null.
        /// </summary>
        public PerformGACSDiscoveryResponse PerformGACSDiscovery(String id, String address, String transactionId = "")
        {
            try
            {
                Tracer.AccountConfig.Trace("Performing GACS Discovery for address: " + address);
                var myReq = new AccountConfigRequestContext(true);
                requestMap.TryAdd(id, myReq);
                var payload = JsonConvert.SerializeObject(new Dictionary<String, String> { { "address", address }, { "transactionId", string.IsNullOrWhiteSpace(transactionId) ? id : transactionId } });
                accConfigBridge.performGACSDiscovery(id, payload);

                myReq.WaitForResponse();

                OnPerformGACSDiscoveryCompleteResponse OnPerformGACSDiscoveryResponse = JsonConvert.DeserializeObject<OnPerformGACSDiscoveryCompleteResponse>(myReq.Response);

                if (OnPerformGACSDiscoveryResponse.status == 0)
                {
                    return OnPerformGACSDiscoveryResponse.payload;
                }
                else
                {
                    Tracer.Controller.Error("Error code:" + OnPerformGACSDiscoveryResponse.payload.ErrorCode.ToString() + " Error Message: " + OnPerformGACSDiscoveryResponse.payload.ErrorDescription);
                }
            }
            catch (Exception ex)
            {
                Tracer.Controller.Error($"PerformGACSDiscovery threw an exception = {ex}");
            }
            return null;
        }

        /// <summary>
        /// Follows the same blocking request pattern as PerformGACSDiscovery, with a fresh GUID as
        /// the id, and is answered by OnGetNetworkLocationComplete. It returns null on any failure
        /// status or exception.
        /// </summary>
        public GetNetworkLocationResponse GetNetworkLocation(String url)
        {
            try
            {
                Tracer.AccountConfig.Trace("GetNetworkLocation for url: " + url);
                var id = Guid.NewGuid().ToString();
                var myReq = new AccountConfigRequestContext(true);
                requestMap.TryAdd(id, myReq);
                var payload = JsonConvert.SerializeObject(new Dictionary<String, String> { { "url", url } });
                accConfigBridge.GetNetworkLocation(id, payload);

                myReq.WaitForResponse();

                OnGetNetworkLocationCompleteResponse OnGetNetworkLocationResponse = JsonConvert.DeserializeObject<OnGetNetworkLocationCompleteResponse>(myReq.Response);

                if (OnGetNetworkLocationResponse.status == 0)
                {
                    return OnGetNetworkLocationResponse.payload;
                }
                else
                {
                    Tracer.Controller.Error("Error code:" + OnGetNetworkLocationResponse.payload.ErrorCode.ToString() + " Error Message: " + OnGetNetworkLocationResponse.payload.ErrorDescription);
                }
            }
            catch (Exception ex)
            {
                Tracer.Controller.Error($"GetNetworkLocation threw an exception = {ex}");
            }
            return null;
        }

        public void OnGetNetworkLocationComplete(String id, String response)
        {
            Tracer.AccountConfig.Trace("GetNetworkLocation response received for the  Id : " + id);
            this.SetResponse(id, response);
        }

        public void DisableStoreByGACS(String id, String serviceRecordId, String gacsAllowStoreType)
        {
            Tracer.Controller.Trace("Disabling store by GACS for serviceRecordId - " + serviceRecordId + " and transactionId - " + id);
            DisableStoreByGACSHandler?.Invoke(this, new ToggleStoreByGACSArgs { ServiceRecordID = serviceRecordId, GACSStoreAllowType = gacsAllowStoreType });
        }

        public void EnableStoreByGACS(String id, String serviceRecordId, String gacsStoreAllowType)
        {
            Tracer.Controller.Trace("Enabling store by GACS for serviceRecordId - " + serviceRecordId + " and transactionId - " + id);
            EnableStoreByGACSHandler?.Invoke(this, new ToggleStoreByGACSArgs { ServiceRecordID = serviceRecordId, GACSStoreAllowType = gacsStoreAllowType });
        }

        public void OnPerformGACSDiscoveryComplete(String id, String response)
        {
            Tracer.AccountConfig.Trace("PerformGACSDiscovery response received for the  Id : " + id);
            this.SetResponse(id, response);
        }

        public void OnGetAppConfigDiscoveryDocumentComplete(String id, String response)
        {
            Tracer.AccountConfig.Trace("GetAppConfigDiscoveryDocument response received for the  Id : " + id);
            this.SetResponse(id, response);
        }

        /// <summary>
        /// Completes a pending blocking request. TryRemove means each context is signalled at most
        /// once, and a late, repeated or unknown id is ignored. The response is stored before
        /// GotResponse, so the waiting thread can read it as soon as it wakes.
        /// </summary>
        public void SetResponse(String id, String response)
        {
            Tracer.AccountConfig.Trace("SetResponse called for the id: " + id);
            IAccountConfigRequestContext myReq;
            if (requestMap.TryRemove(id, out myReq))
            {
                myReq.Response = response;
                myReq.GotResponse();
            }
        }

        /// <summary>
        /// Passes the raw string straight to AccountConfigCommon; the V2 variant below parses it
        /// here instead.
        /// </summary>
        public void SetAddressDiscoveredStoreUrls(String storeUrlWithAddress)
        {
            AccountConfigLib.AccountConfigCommon.SetAddressDiscoveredStoreURLs(storeUrlWithAddress);
        }

        /// <summary>
        /// Adds every store found by address discovery, then switches to the one marked selected.
        /// Entries of type serviceURL become dummy providers, allowedWebStoreURL entries become
        /// custom portals, and other types are skipped. GACS endpoints are resolved once for the
        /// address and passed only to stores whose settingsAvailability is settingsAvailable. Any
        /// exception is logged and stops the remaining entries.
        /// </summary>
        public void SetAddressDiscoveredStoreUrlsV2(String storeUrlWithAddress)
        {
            try
            {
                var address = JsonConvert.DeserializeObject<DiscoveredStoreWithAddress>(storeUrlWithAddress);
                var configuredByAdmin = address.configuredByAdmin;
                var storeList = address.storeUrls;
                // Pre-Auth Settings Fetch For GACS and WCA Account Discovery
                String publicGacsSettingsEndpoint = String.Empty;
                String privateGacsSettingsEndpoint = String.Empty;
                if (address.gacsSettingsEndpoints != null)
                {
                    publicGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(address.gacsSettingsEndpoints.publicEndPoint?.url);
                    privateGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(address.gacsSettingsEndpoints.privateEndPoint?.url);
                }
                if (address.isEmail)
                {
                    SentryCrashReporting.AddBreadCrumb($"{storeList?.Count} Email Discovery store added", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                }
                else
                {
                    SentryCrashReporting.AddBreadCrumb($"{storeList?.Count} Url Discovery store added", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                }
                for (int i = 0; i < storeList.Count; i++)
                {
                    if (string.Equals(storeList[i].type, "serviceURL", StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.AccountConfig.Trace("CreateDummyProvider called for storeurl = " + storeList[i].storeUrl);
                        AccountConfigLib.AccountConfigCommon.CreateDummyProviderHandler?.Invoke(this, new CreateDummyProviderArgs
                        {
                            storeUrl = storeList[i].storeUrl,
                            sourceAddress = address.address,
                            isEmail = address.isEmail,
                            publicGACSEndpoint = storeList[i].settingsAvailability.Equals("settingsAvailable", StringComparison.OrdinalIgnoreCase) ? publicGacsSettingsEndpoint : string.Empty,
                            privateGACSEndpoint = storeList[i].settingsAvailability.Equals("settingsAvailable", StringComparison.OrdinalIgnoreCase) ? privateGacsSettingsEndpoint : string.Empty,
                            configuredByAdmin = configuredByAdmin,
                            gacsStoreAllowType = storeList[i].gacsStoreAllowType
                        });
                    }
                    else if (string.Equals(storeList[i].type, "allowedWebStoreURL", StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.AccountConfig.Trace("CustomPortalProvider called for storeurl = " + storeList[i].storeUrl);
                        AddNewCustomPortalProviderHandler?.Invoke(this, new AddNewCustomPortalProviderEventArgs
                        {
                            Id = new Guid().ToString(),
                            Url = storeList[i].storeUrl,
                            gacsSettingsEndPoints = storeList[i].settingsAvailability.Equals("settingsAvailable", StringComparison.OrdinalIgnoreCase) ? address.gacsSettingsEndpoints : null,
                            FTUUrl = address.address,
                            configuredByAdmin = configuredByAdmin,
                            isSelected = storeList[i].isSelected
                        });
                    }
                }
                // find the index of the selected store and switch to that store
                int selectedStoreIndex = storeList.FindIndex(x => x.isSelected == true);
                // Only the first selected store is switched to, by its config URL. With none
                // selected, the current store stays.
                if (selectedStoreIndex != -1)
                {
                    var switchUsingConfigUrl = storeList[selectedStoreIndex].storeUrl;
                    AccountConfigLib.AccountConfigCommon.SwitchProviderHandler?.Invoke(this, new SwitchStoreArgs { switchUsingConfigUrl = switchUsingConfigUrl });
                }
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Error($"SetAddressDiscoveredStoreUrlsV2 threw an exception = {ex}");
            }
        }

        /// <summary>
        /// Fetches pre-auth settings for a store from its public endpoint and skips stores marked
        /// private. The private endpoint in the params is never read, and a missing public endpoint
        /// throws and is logged.
        /// </summary>
        public void FetchGACSSettingsV2(string jsonParams)
        {
            try
            {
                var paramsJson = JsonConvert.DeserializeObject<FetchGACSSettingsV2Params>(jsonParams);
                var storeUrl = paramsJson.storeUrl;
                var gacsSettingsEndpoints = paramsJson.gacsSettingsEndpoints;
                var storeIsStorefront = paramsJson.isStorefront;
                var isGacssettingsPrivate = paramsJson.isPrivate;
                var gacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(gacsSettingsEndpoints.publicEndPoint.url);
                if (!isGacssettingsPrivate)
                {
                    GacsHandler.FetchV2PreAuthSettingsForOnPremUrl(storeUrl, gacsSettingsEndpoint, storeIsStorefront);
                }
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Error($"FetchGACSSettings threw and exception = {ex}");
            }
        }

        /// <summary>
        /// RegisterWindowMessage returns the same message number for the same name in every
        /// process, which is how Receiver can recognise the posted ClearAllCredentials message.
        /// PostMessage does not wait for the message to be handled. The Receiver configuration is
        /// cancelled even when its message window is not found.
        /// </summary>
        private void InformReceiverToClearCreds()
        {
            var clearCredsMessage = (int)NativeMethodsWrapper.RegisterWindowMessage("ClearAllCredentials");
            var receiverWindow = NativeMethodsWrapper.FindWindow("ReceiverMessageClass", "ReceiverMessageWindow");
            if (receiverWindow != IntPtr.Zero)
            {
                Tracer.UI.Trace("Informing receiver to clear creds");
                SentryCrashReporting.AddBreadCrumb("Thread ID: " + Thread.CurrentThread.Name + ", Informing receiver to clear creds", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                NativeMethodsWrapper.PostMessage(receiverWindow, clearCredsMessage, IntPtr.Zero, IntPtr.Zero);
            }

            Receiver.CancelConfigureCR();
        }

        /// <summary>
        /// Aborts everything pending. Queued ConfigureNewAccountWithoutUI calls are dropped, new
        /// discovery refreshes are refused, and each request still in requestMap is answered with
        /// the abort text so blocked callers wake. Memory figures are converted from bytes to whole
        /// megabytes by dividing by 1048576; for example, 3221225472 bytes logs 3072MB. A failure
        /// to read them is logged and does not stop the abort.
        /// </summary>
        public void CleanExit()
        {
            AccountConfigReadyEvent = null;
            IsShuttingDown = true;
            Tracer.AccountConfig.Trace("CleanExit was called - aborting all pending requests!!");
            // The below error message will be consumed by consumer of AccountConfig library - host index
            String errorMessage = "Clearing the requestMap as CleanExit was called";
            try
            {
                var info = new Microsoft.VisualBasic.Devices.ComputerInfo();
                SentryCrashReporting.AddBreadCrumb("Available System Memory during end of the app cycle" + (info.AvailablePhysicalMemory / (1024 * 1024)).ToString() + "MB", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                SentryCrashReporting.AddBreadCrumb("Memory used by the application:" + (System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / (1024 * 1024)).ToString() + "MB", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
            }
            catch(Exception ex)
            {
                Tracer.AccountConfig.Error(ex, "Failed to get system memory information");
            }
            // ConcurrentDictionary.Keys returns a snapshot, so SetResponse can remove entries
            // while this loop runs.
            foreach (var reqId in requestMap.Keys)
            {
                SetResponse(reqId, errorMessage);
            }
        }

        /// <summary>
        /// Error text that StartDiscoveryRefresh returns during shutdown.
        /// </summary>
        public const string ACCOUNTCONFIG_REQUEST_ABORTED = "Aborting refresh flow since cleanexit is called";

        /// <summary>
        /// Static and shared. Each constructor replaces it, ProcessAccountInfoFromReceiver refills
        /// it, and AddSelectedAccount and PickAndAddAccountFromAccountsList read it.
        /// </summary>
        public static AccountInfo accountInfo;

        private IHostIndexControls hostIndexControl;

        /// <summary>
        /// _storedView and _storedHostWindowVisibilityState hold the host state saved when
        /// switchNativeWebView opens the auth view, and they are put back on Restore. Before any
        /// save, the stored window state is off-screen.
        /// </summary>
        private View _storedView = new View();
        private WindowVisibilityState _storedHostWindowVisibilityState = new WindowVisibilityState() { IsOnScreen = false };

        private static IAccountConfigController _instance;

        /// <summary>
        /// Created by the constructor or injected by SetTestPremise, and set to null by Dispose;
        /// the migration methods below use them directly.
        /// </summary>
        private static IAccountMigrationController accountMigrationController;
        private static IWebToNativeAccountMigrationController webToNativeAccountMigrationController;

        public void AddNewWSAccount()
        {
            accountMigrationController.AddNewWSAccount();
        }

        public void SkipWSMigration()
        {
            accountMigrationController.SkipWSMigration();
        }

        /// <summary>
        /// skipCount goes to the web layer as given, as a string.
        /// </summary>
        public void StartAccountMigrationFlow(string skipCount)
        {
            accConfigBridge.startAccountMigrationFlow(skipCount);
        }

        public IAccountMigrationController GetAccountMigrationInstance()
        {
            return accountMigrationController;
        }

        public void MigrateAccountFromWebToNative(IGlobalState state, String storeUrl, string gatewayUrl)
        {
            webToNativeAccountMigrationController.MigrateAccountFromWebToNative(state, storeUrl, gatewayUrl);
        }

        /// <summary>
        /// Validates on a pool thread and returns the result through
        /// onValidateConfigSettingsComplete. On an exception only a trace is written, and the
        /// bridge gets no reply for reqId.
        /// </summary>
        public void ValidateConfigSettings(String reqId, String jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    var config = AccountConfigCommon.ValidateConfigSettings(jsonParams);
                    accConfigBridge.onValidateConfigSettingsComplete(reqId, JsonConvert.SerializeObject(config));
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATESETTINGS]?.TrySetResult("ValidateConfigSettings");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Trace("Exception validating config settings for reqId " + reqId);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATESETTINGS]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Validates on a pool thread and replies through onValidatePublicCertChainComplete. As
        /// with ValidateConfigSettings, an exception sends no reply for reqId.
        /// </summary>
        public void ValidatePublicCertChain(String reqId, String certificate)
        {
            Task.Run(() =>
            {
                try
                {
                    var certChainValidationResponse = AccountConfigCommon.ValidateCertChain(certificate);
                    accConfigBridge.onValidatePublicCertChainComplete(reqId, JsonConvert.SerializeObject(certChainValidationResponse));

                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetResult("ValidatePublicCertChain");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Trace("Exception validating public certificate chain for reqId " + reqId);
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Unlike the two validations above, an exception still sends a reply: a success response
        /// whose payload has isValid false. It completes the same VALIDATEPUBLICCERT test source as
        /// ValidatePublicCertChain.
        /// </summary>
        public void ValidateCertChainAndPayload(String reqId, String jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    var certChainAndPayloadValidationResponse = AccountConfigCommon.ValidateCertChainAndPayload(jsonParams);
                    accConfigBridge.onValidateCertChainAndPayloadComplete(reqId, JsonConvert.SerializeObject(certChainAndPayloadValidationResponse));

                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetResult("ValidateCertChainAndPayload");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Trace("Exception validating certificate chain and payload for reqId " + reqId);
                    AccountConfigCallbackResponse certChainAndPayloadValidationResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new ValidateCertificateAndPayloadCallback() { isValid = false });
                    accConfigBridge.onValidateCertChainAndPayloadComplete(reqId, JsonConvert.SerializeObject(certChainAndPayloadValidationResponse));

                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Looks up a store URL for an email address through AppReceiver's DNS and DHCP discovery,
        /// on a pool thread. A failed lookup is reported as a failure response with code
        /// ErrorStatus.__Last. Only an exception outside the lookup, such as bad JSON, leaves the
        /// bridge without a reply.
        /// </summary>
        public void GetEmailDiscoveredUrlUsingDNSandDHCP(String reqId, String jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    var paramsJObject = JsonConvert.DeserializeObject<GetEmailDiscoveredUrlUsingDNSandDHCPReqObj>(jsonParams);
                    (bool success, string discoveredUrl) = GetEmailDiscoveredUrlUsingDNSandDHCP(paramsJObject.address);
                    AccountConfigCallbackResponse callbackResponse;
                    if (success)
                    {
                        callbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new GetEmailDiscoveredUrlUsingDNSandDHCPCallbackPayload()
                        {
                            discoveredUrl = discoveredUrl
                        });
                    }
                    else
                    {
                        callbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload((int) ErrorStatus.__Last, "email discovery using DNS and DHCP failed", "");
                    }
                    accConfigBridge.onGetEmailDiscoveredUrlUsingDNSandDHCPComplete(reqId, JsonConvert.SerializeObject(callbackResponse));
                    if (taskCompletionSources != null)
                    {
                        taskCompletionSources[TaskCompletionSourceKeys.GETEMAILDISCOVEREDURLUSINGDNSANDDHCP]?.TrySetResult("GetEmailDiscoveredUrlUsingDNSandDHCP");
                    }
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error($"Exception while getting discovered url for email using dns/dhcp for reqId {reqId}: {ex}");
                    if (taskCompletionSources != null)
                    {
                        taskCompletionSources[TaskCompletionSourceKeys.GETEMAILDISCOVEREDURLUSINGDNSANDDHCP]?.TrySetException(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Parses only the address from the params and delegates to GacsConfigLifecycle, passing
        /// along the bridge and the test sources.
        /// </summary>
        public void GetAppConfigDiscoveryDocument(String reqId, String jsonParams)
        {
            var paramsJObject = JsonConvert.DeserializeObject<AccountConfig.GACS.CommonFlow.GetAppConfigDiscoveryDocumentReqObj>(jsonParams);
            AccountConfig.GACS.CommonFlow.GacsConfigLifecycle.GetAppConfigDiscoveryDocument(reqId, paramsJObject.address, accConfigBridge, taskCompletionSources);
        }

        /// <summary>
        /// Lists every store configured for hybrid GACS as store URL, gateway and type, on a pool
        /// thread. A null result gives a success response with an empty list. On an exception, a
        /// failure carrying ErrorStatus.GACSSettingsMalformedError and the exception message is
        /// sent, so the web side gets an answer for reqId in both cases.
        /// </summary>
        public void GetAllGACSHybridStoresInfo(String reqId)
        {
            Task.Run(() =>
            {
                var gacsHybridStoresInfoModelList = new List<GACSHybridStoreInfoModel>();
                try
                {
                    var gacsHybridStoresInfo = GACSHybridUtility.GetGACSHybridStoresInfo();
                    if (gacsHybridStoresInfo != null)
                    {
                        foreach (var gacsStoreUrl in gacsHybridStoresInfo.Keys.ToList())
                        {
                            var gacsMetaObj = gacsHybridStoresInfo[gacsStoreUrl];
                            // A null entry still yields a store, with null gateway and type.
                            gacsHybridStoresInfoModelList.Add(new GACSHybridStoreInfoModel
                            {
                                StoreURL = gacsStoreUrl,
                                GatewayURL = gacsMetaObj?.GatewayURL,
                                Type = gacsMetaObj?.Type
                            });
                        }
                    }
                    var response = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new GetAllGACSHybridStoresInfoPayload
                    {
                        stores = gacsHybridStoresInfoModelList
                    });
                    accConfigBridge.onGetAllGACSHybridStoresInfoComplete(reqId, JsonConvert.SerializeObject(response));
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.GETALLGACSHYBRIDSTORESINFO]?.TrySetResult("GetAllGACSHybridStoresInfo");
                }
                catch (Exception ex)
                {
                    var response = AccountConfigCallbackResponse.GenerateFailureCallbackPayload((int)ErrorStatus.GACSSettingsMalformedError, $"getting GACS configured hybrid stores info failed: : {ex.Message}", "");
                    accConfigBridge.onGetAllGACSHybridStoresInfoComplete(reqId, JsonConvert.SerializeObject(response));
                    SentryCrashReporting.AddBreadCrumb("Exception occurred in GetAllGACSHybridStoresInfo " + ex.Message, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                    Tracer.AccountConfig.Error($"Exception while getting GACS configured hybrid stores info for reqId {reqId}: {ex}");
                    if (taskCompletionSources != null)
                        taskCompletionSources[TaskCompletionSourceKeys.GETALLGACSHYBRIDSTORESINFO]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Opens or closes the AuthmanLite view. WMAuthView saves the host's window state and view,
        /// forces the window on screen and active, shows AuthmanLiteView and records referenceUri
        /// on the AuthmanLite controller. Restore reapplies the saved window state only when the
        /// window is currently on screen, restores the saved view and clears the AuthmanLite state.
        /// Names are trimmed and compared case-insensitively, and any other name is only traced.
        /// </summary>
        public void switchNativeWebView(string switchNativeWebViewParamsJson)
        {
            var paramsJObject = JsonConvert.DeserializeObject<SwitchNativeWebViewParams>(switchNativeWebViewParamsJson);
            string webView = paramsJObject?.WebView;

            Tracer.AccountConfig.Trace("switchNativeWebView : " + switchNativeWebViewParamsJson);

            if (String.Equals(webView.Trim(), "WMAuthView", StringComparison.OrdinalIgnoreCase))
            {
                _storedHostWindowVisibilityState = hostIndexControl.WindowVisibilityState;
                _storedView = hostIndexControl.CurrentView;
                hostIndexControl.WindowVisibilityState = new WindowVisibilityState()
                {
                    IsOnScreen = true,
                    ShouldActivate = true
                };
                hostIndexControl.CurrentView = View.AuthmanLiteView;
                AuthmanLite.AuthmanLiteController.IsAMLWindowOpen = true;
                AuthmanLite.AuthmanLiteController.GetInstance().referenceUri = paramsJObject?.referenceUri;
            }
            else if (String.Equals(webView.Trim(), "Restore", StringComparison.OrdinalIgnoreCase))
            {
                // A window that is already hidden stays hidden rather than returning to the state
                // saved before the auth view opened.
                if (hostIndexControl.WindowVisibilityState.IsOnScreen)
                {
                    hostIndexControl.WindowVisibilityState = _storedHostWindowVisibilityState;
                }
                hostIndexControl.RestoreViewOnLoginWindowClose(_storedView);
                AuthmanLite.AuthmanLiteController.GetInstance().referenceUri = "";
                AuthmanLite.AuthmanLiteController.IsAMLWindowOpen = false;
            }
            else
            {
                Tracer.AccountConfig.Trace("Cannot switch to web view : " + webView);
            }
        }

        /// <summary>
        /// Wraps AppReceiver.GetConfigForEmail so that a failure becomes (false, null) instead of
        /// an exception. On success the URL is returned as given, without a check for blank.
        /// </summary>
        private (bool, String) GetEmailDiscoveredUrlUsingDNSandDHCP(String address)
        {
            string discoveredUrl = null;

            try
            {
                discoveredUrl = AppReceiver.GetConfigForEmail(address); // throws exception if the discovery failed

                Tracer.AccountConfig.Trace("GetEmailDiscoveredUrlUsingDNSandDHCP discovered url: " + discoveredUrl);
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Trace($"GetEmailDiscoveredUrlUsingDNSandDHCP failed due to error: {ex}");
                return (false, discoveredUrl);
            }

            return (true, discoveredUrl);
        }

        /// <summary>
        /// Handler for the main window being loaded; sender must be a DependencyObject inside a
        /// Window. The handle read here is the one StartLegacyStoreFlow passes to Receiver.
        /// </summary>
        public static void OnMainWindowLoaded(object sender, EventArgs args)
        {
            WpfWindowHandle = new WindowInteropHelper(System.Windows.Window.GetWindow((System.Windows.DependencyObject)sender)).Handle;
        }

        /// <summary>
        /// Chooses the outcome of a completed Receiver configuration from the state saved by
        /// ProcessAccountInfoFromReceiver. An empty discovered list fails with
        /// GACSAccountNotFoundError. A selected account is trusted after optional GACS work, and a
        /// success with no accounts is returned. A non-empty list without a selection is returned
        /// whole in the success payload, and nothing is trusted.
        /// </summary>
        private AccountConfigCallbackResponse PickAndAddAccountFromAccountsList()
        {
            AccountConfigCallbackResponse callbackResponse;
            if (accountInfo.GetDiscoveredAccountList().Count == 0)
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::DiscoveredList was empty, no account found");
                callbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload((int)ErrorStatus.GACSAccountNotFoundError, "No account found which can be trusted", "");
            }
            else if (!String.IsNullOrWhiteSpace(SelectedAccount))
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::SelectedAccount " + SelectedAccount + " will be trusted");
                SentryCrashReporting.AddBreadCrumb("PickAndAddAccountFromAccountsList::SelectedAccount " + SelectedAccount + " will be trusted", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                String publicGacsSettingsEndpoint = String.Empty;
                String privateGacsSettingsEndpoint = String.Empty;
                try
                {
                    // This block blocks on PerformGACSDiscovery. Any exception thrown in it is
                    // logged, and the account is still trusted below.
                    if (Dazzle.Config.IsAuthenticatedGlobalAppConfigServiceEnabled)
                    {
                        var guid = Guid.NewGuid().ToString();
                        var account = accountInfo.GetDiscoveredAccountList().FirstOrDefault(account => string.Equals(account.ctxAccountId, SelectedAccount));

                        var performGacsDiscoveryResponse = this.PerformGACSDiscovery(guid, account.storeURL);
                        var gacsDiscoveryModel = new GacsDiscoveryModel
                        {
                            Address = account.storeURL,
                            Signature = performGacsDiscoveryResponse.Signature,
                            RawDiscoveryResponse = performGacsDiscoveryResponse.RawDiscoveryResponse
                        };
                        if (!Dazzle.Config.IsCommonGacsLibraryFlowEnabled)
                        {
                            GacsHandler.WriteGacsDiscoveryResponse(gacsDiscoveryModel, account.storeURL);
                        }

                        var selectedStore = performGacsDiscoveryResponse?.StoreUrls?.FirstOrDefault(store => store.isSelected);
                        var gacsSettingsLevel = selectedStore?.settingsAvailability;
                        // Without a selected store in the discovery result, the type defaults to
                        // multiple.
                        var addingStoreType = selectedStore?.gacsStoreAllowType ?? AccountConfigLib.GacsStoreAllowTypeEnum.multiple.ToString();
                        // A single-type store is refused when the check disallows it, unless it is
                        // a hybrid GACS store. This is the only path in the method that returns
                        // failure without trusting the account.
                        if (!GacsHandler.IsSingleStoreTypeStoreAdditionAllowed(addingStoreType, account.storeURL) && !GACSHybridUtility.IsHybridGACSStore(account.storeURL))
                        {
                            return callbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload((int)ErrorStatus.GACSaccountExitsError, "secondary store with store type single is not allowed as an account already exists", "");
                        }

                        // Endpoints stay empty unless the selected store reports
                        // settingsAvailable, but AddEndpointsHandler is raised with the account's
                        // URLs either way.
                        if (string.Equals(gacsSettingsLevel, "settingsAvailable", StringComparison.OrdinalIgnoreCase))
                        {
                            publicGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(performGacsDiscoveryResponse?.GacsSettingsEndpoints?.publicEndPoint?.url);
                            privateGacsSettingsEndpoint = ConfigUtils.GetWorkspaceGacsSettingsEndPoint(performGacsDiscoveryResponse?.GacsSettingsEndpoints?.privateEndPoint?.url);
                        }

                        // The endpoints are registered for the selected account, which is the
                        // one being trusted.
                        AddEndpointsHandler?.Invoke(this, new AddEndpointsEventArgs()
                        {
                            PublicGACSEndpoint = publicGacsSettingsEndpoint,
                            PrivateGACSEndpoint = privateGacsSettingsEndpoint,
                            FtuUrl = account.ftuURL,
                            DiscoveryUrl = account.storeURL,
                            AccountId = account.ctxAccountId,
                            GACSStoreAllowType = addingStoreType
                        });
                    }
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error($"Error occurred while performing GACS discovery for selected account: {ex}");
                }

                Receiver.TrustAccount(SelectedAccount, retain: true);
                callbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload() { accounts = new List<Account>() });
                hostIndexControl.RestoreWindowToAppropriateState(showWindowOnTop: false, caller: "CWA");
            }
            else
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::DiscoveredList has many entries. User has to pick one");
                SentryCrashReporting.AddBreadCrumb("PickAndAddAccountFromAccountsList::DiscoveredList has many entries. User has to pick one", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                callbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload() { accounts = accountInfo.GetDiscoveredAccountList() });
            }

            return callbackResponse;
        }

        /// <summary>
        /// Answers yes exactly when the host window is on screen, as a success response holding
        /// that status.
        /// </summary>
        public void IsSwitchViewAllowedOnAuthUI(String reqId)
        {
            Tracer.AccountConfig.Trace($"isSwitchViewAllowedOnAuthUI with reqId {reqId}");
            var status = hostIndexControl.WindowVisibilityState.IsOnScreen;
            var callbackJson = JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new IsSwitchViewAllowedOnAuthUICallbackPayload { status = status }));
            accConfigBridge.onIsSwitchViewAllowedonAuthUIComplete(reqId, callbackJson);
        }

        /// <summary>
        /// Keys for the test task completion sources. Several flows share a key: LEGACYFLOW is
        /// signalled by StartLegacyStoreFlow, HandleConfigCRResponse and AddSelectedAccount, and
        /// VALIDATEPUBLICCERT by both certificate validations. A test awaiting one of these keys
        /// therefore cannot tell which flow set it.
        /// </summary>
        public enum TaskCompletionSourceKeys
        {
            CLOUDFLOW,
            LEGACYFLOW,
            VALIDATESETTINGS,
            GETACCOUNTS,
            CUSTOMPORTAL,
            VALIDATEPUBLICCERT,
            ONPREMFLOW,
            GETEMAILDISCOVEREDURLUSINGDNSANDDHCP,
            GETAPPCONFIGDISCOVERYDOCUMENT,
            GETALLGACSHYBRIDSTORESINFO
        }

        /// <summary>
        /// Pending blocking requests by id. StartDiscoveryRefresh, PerformGACSDiscovery and
        /// GetNetworkLocation add entries, SetResponse removes them, and CleanExit drains them.
        /// </summary>
        private static ConcurrentDictionary<string, IAccountConfigRequestContext> requestMap;
        /// <summary>
        /// Null unless SetTestPremise created it. Every use checks for null first, so production
        /// runs ignore it.
        /// </summary>
        public static IDictionary<TaskCompletionSourceKeys, TaskCompletionSource<string>> taskCompletionSources;

        /// <summary>
        /// Injected by SetTestPremise or built by the constructor, and shared by all instances.
        /// </summary>
        private static IAppReceiverWrapper Receiver;
        private static INativeMethodsWrapper NativeMethodsWrapper;
        private List<string> _preservedRequestID = new List<string>();
        static Analytics.ICtxAnalytics ctxAnalytics;
    }
}
