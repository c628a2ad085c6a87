/*
 * Builds the browser view and its three controllers, and subscribes to static account-flow events.
 * Page requests to list, add, switch, toggle and remove stores are then carried out on the shared
 * state's provider and resource lists and on the current user's registry. Every add path goes
 * through AddStore, answers the page through the event's callback or arguments, and only then
 * raises AddAccountFlowFinished through AccountAdded. Removal raises StoreDeletion before anything
 * is deleted; this host handles that event itself by clearing the store's sign-in state and
 * waiting for that to finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AADSSO;
using AccountConfig;
using AccountConfig.SessionRecording;
using AccountConfigLib;
using AuthmanLite;
using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json;
using Shared;
using Stubs.BrowserPage;
using UtilityDotNet;

namespace Dazzle
{
    /// <summary>
    /// The program's account and sign-in part: the main window, the web view showing the page, and
    /// the script objects the page calls (accountConfigNative, ctxsNative, external, the AAD SSO
    /// object); the store work the account flows ask the program for (list, add, switch stores,
    /// their settings endpoints) is done here on the global state.
    /// </summary>
    public class AccountHost : IDisposable
    {
        /// <summary>
        /// The shared program state; the handlers read and change its provider and resource lists
        /// directly.
        /// </summary>
        private readonly GlobalState state;

        public HostIndex Window { get; } = new HostIndex();
        public ICtxWebBrowser MainView { get; }
        public AccountConfigController AccountConfig { get; }
        public AuthmanLiteController AuthmanLite { get; }
        public AADSSOController AadSso { get; }

        public AccountHost(GlobalState state, string userDataFolder)
        {
            this.state = state;
            // The same environment object goes to both the main view and the AuthmanLite
            // controller.
            var environment = new BrowserEnvironment(userDataFolder);
            MainView = new CTXBrowserFactory().GetBrowser(environment, "main", new BrowserOptions());
            var comms = new CallsToJavascript(MainView);

            // Handlers are attached before the controllers are built, so any of these events
            // raised during controller construction already reach this host.
            AccountConfigCommon.GetAccountsHandler += OnGetAccounts;
            AccountConfigCommon.SwitchProviderHandler += OnSwitchStore;
            AccountConfigCommon.CreateDummyProviderHandler += OnCreateDummyStore;
            AccountConfigController.AddNewCloudProviderHandler += OnAddCloudStore;
            AccountConfigController.AddNewOnPremProviderHandler += OnAddOnPremStore;
            AccountConfigController.AddNewCustomPortalProviderHandler += OnAddCustomPortal;
            AccountConfigController.AddEndpointsHandler += OnAddEndpoints;
            // Both toggles go through ToggleStore and differ only in the disabled flag they pass.
            AccountConfigController.DisableStoreByGACSHandler += (s, e) => ToggleStore((ToggleStoreByGACSArgs)e, true);
            AccountConfigController.EnableStoreByGACSHandler += (s, e) => ToggleStore((ToggleStoreByGACSArgs)e, false);
            // RemoveStore raises this same event, so removing a store through this host first runs
            // OnStoreDeletion.
            EventManager.Register("StoreDeletion", OnStoreDeletion);

            AccountConfig = new AccountConfigController(Window, MainView, comms);
            AuthmanLite = new AuthmanLiteController(Window, MainView, comms, environment, new EventBusAML());
            AadSso = new AADSSOController(MainView, comms);
            // The page answers AAD SSO token requests through SetAADResponse / SetAADError.
            MainView.SetJavaScriptObjectRepository(AadSso, "aadssoNative", true);
            GacsHandler.Register(state.Providers);
            Dazzle.BrowserLauncher.CtxBrowserHelper.State = state;
            SessionRecordingIpc.Providers = state.Providers;
            // The page is loaded last, after the script object is registered and every handler is
            // wired.
            MainView.LoadURL(Config.AboutBlankURI);
        }

        /// <summary>
        /// The -page job: the page (the console stand-in) sends script calls from input, one per
        /// line, until input ends. A job given runs meanwhile on the account side (a store's
        /// removal, whose sign-out the page answers); when input ends, what the page left
        /// unanswered is aborted as at exit, and the job is waited for.
        /// </summary>
        public static int RunPage(GlobalState state, TextReader input, Action<AccountHost> job = null)
        {
            // The web view's data lives in one fixed folder under the temp path, so every run uses
            // the same folder.
            using (var host = new AccountHost(state, Path.Combine(Path.GetTempPath(), "Dazzle.WebView")))
            {
                // The job starts on a thread-pool task before the page loop, so it can wait on
                // answers the page gives; with a null job the task finishes at once.
                Task running = Task.Run(() => job?.Invoke(host));
                ConsolePage.Instance.Run(input);
                // The order matters: waiting on the job before PageEnded could block on an answer
                // that the ended page will never give.
                host.PageEnded();
                // Anything the job throws surfaces here wrapped in an AggregateException from
                // Wait, and the using block still disposes the host.
                running.Wait();
            }
            // Returns 0 whenever the page and the job end without throwing.
            return 0;
        }

        /// <summary>
        /// The page's input has ended: what waits for its answer is aborted as at exit, and the
        /// page's calls still running are given a moment to end.
        /// </summary>
        public void PageEnded()
        {
            AuthmanLite.CleanExit();
            AccountConfig.CleanExit();
            ConsolePage.Instance.WaitForCalls(TimeSpan.FromSeconds(10));
        }

        private void OnGetAccounts(object sender, EventArgs e)
        {
            var args = (GetAccountsEventArgs)e;
            // The list is built after Program.LoadStores, from state.Providers as it stands at
            // that point.
            Program.LoadStores(state);
            // isCurrentStore compares interface references, so only the exact CurrentProvider
            // object matches.
            var accounts = state.Providers.Select(p => new AccountDetails
            {
                storeName = p.FriendlyName,
                storeID = p.ID,
                storeURL = p.ConfigURL,
                ctxAccountId = p.ServiceRecordId,
                enabled = p.Enabled,
                isCurrentStore = p == state.CurrentProvider
            }).ToList();
            args.Callback(args.Id, JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new GetAccountsCallbackPayload { accounts = accounts })));
        }

        private void OnAddCloudStore(object sender, EventArgs e)
        {
            var args = (AddNewCloudProviderEventArgs)e;
            // The discovery endpoints' storeUrl wins; the first-time-use URL is used only when
            // that value is missing or blank.
            string url = Value(args.DiscoveryEndpointsJson, "storeUrl") ?? args.FTUUrl;
            // The name may be null; AddStore then falls back to the URL's host.
            string name = Value(args.RoamingAccountsEndpointsJson, "Name");
            args.Callback(args.Id, AddStore(name, url, true, args.ConfiguredByAdmin, args.GACSSettingsEndpointsJson, FailureCodes.CLOUD_FLOW_ERROR, out IProvider added));
            // This runs after the callback, so the page has its reply before
            // AddAccountFlowFinished is sent; when the add failed, added is null and nothing is
            // sent.
            AccountAdded(added);
        }

        private void OnAddOnPremStore(object sender, EventArgs e)
        {
            var args = (AddNewOnPremProviderEventArgs)e;
            string url = Value(args.DiscoveryEndpointsJson, "storeUrl") ?? args.FtuUrl;
            // The on-prem flow passes no configuredByAdmin value, so AddStore stores an empty
            // string for it.
            args.Callback(args.Id, AddStore(args.RoamingAccountsEndpointsJson?.name, url, false, null, args.GACSSettingsEndpoints, FailureCodes.ONPREM_FLOW_ERROR, out IProvider added));
            AccountAdded(added);
        }

        private void OnAddCustomPortal(object sender, EventArgs e)
        {
            var args = (AddNewCustomPortalProviderEventArgs)e;
            string response = AddStore(null, args.Url, false, args.configuredByAdmin, args.gacsSettingsEndPoints, FailureCodes.CUSTOM_PORTAL_FLOW_ERROR, out IProvider added);
            // This flow gets its reply as a deserialized object on the args rather than through a
            // callback string, and the controller then continues the flow.
            args.CallbackResponse = JsonConvert.DeserializeObject<AccountConfigCallbackResponse>(response);
            AccountConfig.StartCustomPortalFlowCallback(this, args);
            AccountAdded(added);
        }

        private void OnCreateDummyStore(object sender, EventArgs e)
        {
            var args = (CreateDummyProviderArgs)e;
            var endpoints = new GacsSettingsEndPoints
            {
                publicEndPoint = new GACSPublicEndPoint { url = args.publicGACSEndpoint },
                privateEndPoint = new GACSPrivateEndPoint { url = args.privateGACSEndpoint }
            };
            // The reply string is not used here; a rejected URL leaves added null, so AccountAdded
            // does nothing.
            AddStore(null, args.storeUrl, false, args.configuredByAdmin, endpoints, FailureCodes.ONPREM_FLOW_ERROR, out IProvider added);
            AccountAdded(added);
        }

        /// <summary>
        /// Adds the store (its key under Sites) and refreshes its resources. Returns the page's
        /// reply: the store, or the failure.
        /// </summary>
        public string AddStore(string name, string url, bool isCloudAccount, string configuredByAdmin, GacsSettingsEndPoints endpoints, int failureCode, out IProvider added)
        {
            added = null;
            IProvider provider;
            var factory = new StoreProviderFactory();
            // Blank or malformed URLs are rejected before anything is written: no registry key, no
            // list entry, and added stays null.
            if (string.IsNullOrWhiteSpace(url) || !factory.ValidateURLFormat(url))
            {
                Window.Display("[account] not a store address: " + url);
                return JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateFailureCallbackPayload(failureCode, "Not a store URL: " + url));
            }

            // CreateSubKey opens the Sites key, creating it if it is missing, and the key is
            // closed once the factory has used it.
            using (RegistryKey sites = Registry.CurrentUser.CreateSubKey(StoreProviderFactory.SitesKey))
            {
                provider = factory.Create(state, sites, string.IsNullOrWhiteSpace(name) ? new Uri(url).Host : name, url, configuredByAdmin ?? string.Empty, isCloudAccount);
            }
            (provider as StoreProvider)?.SetCloudAccount(isCloudAccount);
            // The endpoint URL is passed to ConfigUtils even when endpoints or one of its parts is
            // null; in that case the null-conditional chain passes null.
            provider.SetPublicGACSSettingsEndpoint(ConfigUtils.GetWorkspaceGacsSettingsEndPoint(endpoints?.publicEndPoint?.url));
            provider.SetPrivateGACSSettingsEndpoint(ConfigUtils.GetWorkspaceGacsSettingsEndPoint(endpoints?.privateEndPoint?.url));
            // The provider joins the shared list before the refresh, so it stays added and is
            // reported as added even when the store cannot be reached.
            state.Providers.Add(provider);
            added = provider;
            Window.Display("[account] store added: " + provider.ID + " " + url);

            try
            {
                // A forced refresh is started with an empty known-resource list. Only CommsError
                // is caught; any other exception leaves this method with the store already in the
                // list and no reply returned.
                provider.RefreshResources(new List<IResource>(), RefreshMode.Forced, false, null, UserIntent.Refresh);
                // The count scans every resource in the shared state for this provider.
                Window.Display("[account] store " + provider.ID + " refreshed: " + state.Resources.Count(r => r.Provider == provider) + " resources");
            }
            catch (CommsError ex)
            {
                Window.Display("[account] store " + provider.ID + " not reached: " + ex.Message);
            }

            // The success reply gives the page the new store's ID, the URL exactly as given, and
            // its service record id.
            return JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new Dictionary<string, string>
            {
                { "storeId", provider.ID },
                { "storeUrl", url },
                { "serviceRecordId", provider.ServiceRecordId }
            }));
        }

        /// <summary>
        /// Once the page has its reply, the program is told that the account was added
        /// (AddAccountFlowFinished: the store's configuration settings are fetched).
        /// </summary>
        public void AccountAdded(IProvider provider)
        {
            // A null provider, which comes from a rejected URL, sends nothing.
            if (provider != null)
            {
                EventManager.SendEvent("AddAccountFlowFinished", this, new AddAccountFlowFinishedEventArgs { serviceRecordId = provider.ServiceRecordId, storeUrl = provider.ConfigURL });
            }
        }

        private void OnAddEndpoints(object sender, EventArgs e)
        {
            var args = (AddEndpointsEventArgs)e;
            // The store is matched on its config URL against either the discovery or the
            // first-time-use URL, ignoring case and trailing slashes; the first match wins, and no
            // match changes nothing.
            var provider = state.Providers.FirstOrDefault(p => SameUrl(p.ConfigURL, args.DiscoveryUrl) || SameUrl(p.ConfigURL, args.FtuUrl));
            provider?.SetPublicGACSSettingsEndpoint(args.PublicGACSEndpoint);
            provider?.SetPrivateGACSSettingsEndpoint(args.PrivateGACSEndpoint);
        }

        private void OnSwitchStore(object sender, EventArgs e)
        {
            var args = (SwitchStoreArgs)e;
            // A store matches on its service record id, its ID, or its config URL; the first match
            // in provider order wins.
            var provider = state.Providers.FirstOrDefault(p => p.ServiceRecordId == args.switchUsingStoreId || p.ID == args.switchUsingStoreId || SameUrl(p.ConfigURL, args.switchUsingConfigUrl));
            Window.Display("[account] switch to store: " + (provider?.ID ?? "(none)"));
            if (provider == null)
            {
                return;
            }

            // The chosen store's account becomes the primary one, as CWAHelper reads it: IsPrimary
            // "True" on its key, whose subkey is the store's service record id; "False" on the others.
            using (RegistryKey accounts = Registry.CurrentUser.CreateSubKey(CWAHelper.GalretiaAccountKey))
            {
                // Every existing account is first marked non-primary, so afterwards only the
                // chosen store's key holds True.
                foreach (string name in accounts.GetSubKeyNames())
                {
                    using (RegistryKey account = accounts.OpenSubKey(name, true))
                    {
                        account.SetValue(CWAHelper.IsPrimary, bool.FalseString);
                    }
                }

                // The chosen store's key is deleted and rebuilt, so it holds only IsPrimary and
                // the one service-record subkey; the false argument means a missing key raises no
                // error.
                accounts.DeleteSubKeyTree(provider.ID, false);
                using (RegistryKey account = accounts.CreateSubKey(provider.ID))
                {
                    account.SetValue(CWAHelper.IsPrimary, bool.TrueString);
                    // The subkey matters only for its name, so it is disposed at once.
                    account.CreateSubKey(provider.ServiceRecordId).Dispose();
                }
            }
        }

        private void ToggleStore(ToggleStoreByGACSArgs args, bool disabled)
        {
            // Matched on service record id only; an unknown id changes nothing.
            var provider = state.Providers.FirstOrDefault(p => p.ServiceRecordId == args.ServiceRecordID);
            provider?.SetDisabledByGACS(disabled);
        }

        /// <summary>
        /// Removes an account: the program is told first (StoreDeletion: the store is signed out
        /// and its configuration settings state dropped), then the store is deleted.
        /// </summary>
        public void RemoveStore(IProvider provider)
        {
            // The event comes before Delete and the list removal, so a handler that looks the
            // store up by service record id, as OnStoreDeletion does, can still find it.
            EventManager.SendEvent("StoreDeletion", this, new StoreDeletionEventArgs { serviceRecordId = provider.ServiceRecordId, storeUrl = provider.ConfigURL });
            provider.Delete();
            state.Providers.Remove(provider);
            // ToList takes the matches first, so state.Resources is not changed while it is being
            // enumerated.
            foreach (IResource resource in state.Resources.Where(r => r.Provider == provider).ToList())
            {
                state.Resources.Remove(resource);
            }
            Window.Display("[account] store removed: " + provider.ID);
        }

        /// <summary>A store being deleted is signed out (AuthmanLite and its identity provider).</summary>
        private void OnStoreDeletion(object sender, EventArgs e)
        {
            var args = (StoreDeletionEventArgs)e;
            var provider = state.Providers.FirstOrDefault(p => p.ServiceRecordId == args.serviceRecordId);
            // Blocks until the clear finishes; provider is null when no store has the given id.
            AuthmanLite.ClearStateForStore(provider).Wait();
        }

        private static string Value(IDictionary<string, string> values, string name)
        {
            // Returns null for a null map, a missing key or a blank value, so callers can fall
            // back with ??.
            return values != null && values.TryGetValue(name, out string value) && !string.IsNullOrWhiteSpace(value) ? value : null;
        }

        private static bool SameUrl(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a.TrimEnd('/'), b?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            // The controllers are disposed first, and then this host's named handlers are detached
            // from the static events.
            AuthmanLite.Dispose();
            AccountConfig.Dispose();
            AccountConfigCommon.GetAccountsHandler -= OnGetAccounts;
            AccountConfigCommon.SwitchProviderHandler -= OnSwitchStore;
            AccountConfigCommon.CreateDummyProviderHandler -= OnCreateDummyStore;
            AccountConfigController.AddNewCloudProviderHandler -= OnAddCloudStore;
            AccountConfigController.AddNewOnPremProviderHandler -= OnAddOnPremStore;
            AccountConfigController.AddNewCustomPortalProviderHandler -= OnAddCustomPortal;
            AccountConfigController.AddEndpointsHandler -= OnAddEndpoints;
            EventManager.Unregister("StoreDeletion", OnStoreDeletion);
        }
    }
}
