using global::Analytics;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.CustomMessageBox;
using Dazzle.Model.WebToNativeMigration;
using Dazzle.Resources;
using Dazzle.BaseClassLibrary.Network;
using System;
using System.Linq;
using UtilityDotNet;
using System.Threading.Tasks;
using System.Windows;
using System.Globalization;
using System.Text.RegularExpressions;
using AccountConfigLib;

namespace AccountConfig.WebToNativeAccountMigration
{
    /// <summary>
    /// WebToNativeAccountMigrationController class implements IWebToNativeAccountMigrationController interface.Its functionality is to handle the 
    /// migration of accounts from Web to native.
    /// </summary>
    public class WebToNativeAccountMigrationController :
             IWebToNativeAccountMigrationController
    {
        private IHostIndexControls hostIndexControl;
        private IAccountConfigController controller;
        /// <summary>
        /// These hooks are static, so they are shared by every controller instance. Each is raised
        /// with ?. so a missing subscriber is not an error.
        /// </summary>
        public static EventHandler onAddAccountWithoutUiComplete;
        public static EventHandler switchStore;
        public static Action showStoreDialogs;
        public static EventHandler ExitLoginPage;
        private readonly CWAHelper cwaHelper = new CWAHelper();

        /// <summary>
        /// Holds the id of the latest add request. Completion events carrying any other id are
        /// ignored.
        /// </summary>
        private string addAccountRequestId;

        /// <summary>
        /// Set only after consent is given, and read only when the background add reports failure.
        /// </summary>
        private string trustedUrl;

        /// <summary>
        /// Constructor of WebToNativeAccountMigrationController class.
        /// </summary>
        /// <param name="controller">IAccountConfigController</param>
        /// <param name="hostIndex">IHostIndexControls</param>
        public WebToNativeAccountMigrationController(IAccountConfigController controller, IHostIndexControls hostIndex)
        {
            this.controller = controller;
            this.hostIndexControl = hostIndex;
        }

        /// <summary>
        /// Returns the provider for the given URLs.
        /// </summary>
        /// <param name="state">IGlobalState</param>
        /// <param name="storeUrl">Store URL</param>
        /// <param name="gatewayUrl">Gateway URL</param>
        /// <returns>IProvider</returns>
        public IProvider GetProvider(IGlobalState state, string storeUrl, string gatewayUrl)
        {
            gatewayUrl = gatewayUrl.TrimEnd('/');
            storeUrl = storeUrl.TrimEnd('/');
            return getExistingProvider(state, storeUrl, gatewayUrl);
        }

        /// <summary>
        /// Migrate the Web accounts to Native accounts.
        /// </summary>
        /// <param name="state">global state</param>
        /// <param name="storeUrl">store url</param>
        /// <param name="gatewayUrl">gateway url</param>
        /// <returns>flag which indicates whether migration is success or not</returns>
        public virtual bool MigrateAccountFromWebToNative(IGlobalState state, string storeUrl, string gatewayUrl)
        {
            // The early exit happens only when both URLs are null or empty. If only one is empty,
            // the method goes on.
            if (string.IsNullOrEmpty(storeUrl) && string.IsNullOrEmpty(gatewayUrl))
            {
                Tracer.WebToNativeAccountMigration.Trace($"store URLs are not valid for migration. storeUrl: {storeUrl} , gatewayUrl: {gatewayUrl}");
                return false;
            }

            gatewayUrl = (gatewayUrl ?? string.Empty).TrimEnd('/');
            storeUrl = (storeUrl ?? string.Empty).TrimEnd('/');

            // An already configured matching store always wins over adding a new one.
            IProvider provider = getExistingProvider(state, storeUrl, gatewayUrl);

            if (provider != null)
            {
                Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Found existing store with service record id: {provider.ServiceRecordId} for store url: {storeUrl} , gateway url: {gatewayUrl}");
                Tracer.WebToNativeAccountMigration.Trace($"Found existing provider with SRID: {provider.ServiceRecordId} for store url: {storeUrl} , gateway url: {gatewayUrl}");
                Tracer.WebToNativeAccountMigration.Trace($"Closing any existing login flow");
                // Any login flow is closed before switching, so the old flow does not stay open
                // over the chosen store.
                ExitLoginPage?.Invoke(this, new EventArgs());

                // When the matching store is already current, no switch event is raised. The view
                // refresh and the "switched" analytics still happen.
                if (string.Equals(state.CurrentProvider.ConfigURL.ToLowerInvariant(), storeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Current store has same config url: {state.CurrentProvider.ConfigURL}");
                    Tracer.WebToNativeAccountMigration.Trace($"Current provider has same config url: {state.CurrentProvider.ConfigURL}");
                }
                else
                {
                    Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Switching to existing store with service record id: {provider.ServiceRecordId}");
                    Tracer.WebToNativeAccountMigration.Trace($"Switching to existing provider with SRID: {provider.ServiceRecordId}");
                    switchStore?.Invoke(this, new SwitchStoreArgs() { switchUsingStoreId = provider.ServiceRecordId });
                }
                // Runs on both branches above, so the store dialogs are shown whether or not a
                // switch was needed.
                SwitchView();
                LogAnalyticsEvent(CtxAnalyticsConst.LABEL_WEB_TO_NATIVE_ACCOUNT_SWITCHED);
                return true;
            }

            // Reached only when no configured store matches either URL.
            return AddNewAccount(storeUrl, gatewayUrl);
        }

        /// <summary>
        /// Method to do case-insensitive gateway url comparison for web/cloud account
        /// </summary>
        /// <param name="gatewayUrl">gateway url to compare</param>
        /// <param name="ftuUrl">ftu/serviceUrl in existing provider</param>
        /// <param name="storeUrl">store Url for migrated account</param>
        /// <param name="configUrl">configUrl: gateway# storeName</param>
        /// <returns>bool value stating the comparison result</returns>
        private bool CompareGatewayUrl(string gatewayUrl, string storeUrl, string ftuUrl, string configUrl)
        {
            // An empty gateway never matches, whatever the store URL holds.
            if (string.IsNullOrWhiteSpace(gatewayUrl))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(storeUrl))
            {
                string storeName = GetStoreName(storeUrl);
                if (!string.IsNullOrWhiteSpace(storeName))
                {
                    // scenario: same gateway url is used for different stores, need to match store name as well for this case
                    return string.Equals((gatewayUrl + '#' + storeName), configUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
                }
            }
            else
            {
                // scenario: same gateway or store urls (protocol + hostname) can be used for different accounts(by appending /vpn or /proxy paths), hence comparing accordingly
                Uri gatewayUri = new Uri(gatewayUrl.ToLowerInvariant());
                // Uri requires absolute URLs here. A relative or malformed gatewayUrl or ConfigURL
                // throws UriFormatException out of the lookup.
                Uri ftuUri = new Uri(configUrl.TrimEnd('/').ToLowerInvariant());

                bool isFtuMatching = string.Equals(gatewayUrl, ftuUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
                // Scheme and host must match; a gateway URL with a path must also have the
                // configured URL's path, so accounts on one host that differ by path stay apart. An
                // exact match against the service URL is accepted as well.
                bool isGatewayMatching = gatewayUri.Scheme == ftuUri.Scheme && gatewayUri.Host == ftuUri.Host
                    && (gatewayUri.AbsolutePath == "/" || gatewayUri.AbsolutePath == ftuUri.AbsolutePath.TrimEnd('/'));

                return isFtuMatching || isGatewayMatching;
            }

            // Also reached when a store URL is given but no store name can be taken from it, so
            // such a store can only match by its full URL.
            return false;
        }

        /// <summary>
        /// method to check whether there is an existing provider where there is a store url match or gateway url match, preferring store url match
        /// </summary>
        /// <param name="state">global state</param>
        /// <param name="storeUrl">store url</param>
        /// <param name="gatewayUrl">store url</param>
        /// <returns>a provider if existing, else null</returns>
        private IProvider getExistingProvider(IGlobalState state, string storeUrl, string gatewayUrl)
        {
            if (state.Providers == null)
            {
                return null;
            }
            // For each provider, the store URL test is tried before the gateway test. The first
            // provider in list order that passes either test is returned.
            return state.Providers.FirstOrDefault(
                candidateProvider =>
                    (!string.IsNullOrWhiteSpace(storeUrl)
                    && string.Equals(storeUrl, candidateProvider.ConfigURL.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    ) ||
                    CompareGatewayUrl(gatewayUrl, storeUrl, cwaHelper.GetFtuUrlForServiceRecordId(candidateProvider.ServiceRecordId), candidateProvider.ConfigURL)
                    );
        }

        /// <summary>
        /// Method to check whether a url is ASCII or not.
        /// </summary>
        /// <param name="str">url string</param>
        /// <returns>Returns true if the url string is ASCII.</returns>
        private bool IsASCII(string str)
        {
            foreach (char cr in str)
            {
                // Any UTF-16 code unit above 127 makes the string non-ASCII, including each half
                // of a surrogate pair.
                if (cr > 127)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Method to Add a new UAG ( Cloud Account ) account which had hitherto not been added as a native account.
        /// </summary>
        /// <param name="storeUrl">store url</param>
        /// <param name="gatewayUrl">gateway url</param>
        /// <returns>flag which indicates whether add account is asynchronously initiated or not</returns>
        private bool AddNewAccount(string storeUrl, string gatewayUrl)
        {
            bool isStoreUrlASCII = IsASCII(storeUrl);
            bool isGatewayUrlASCII = IsASCII(gatewayUrl);

            if (!isStoreUrlASCII || !isGatewayUrlASCII)
            {
                // When both URLs are non-ASCII, only the store URL is converted and reported.
                string urlToConvert = (!isStoreUrlASCII) ? storeUrl : gatewayUrl;
                string convertedURL = urlToConvert;
                IdnMapping idnMapping = new IdnMapping();
                try
                {
                    // If the conversion throws, the untouched URL is shown instead.
                    convertedURL = idnMapping.GetAscii(urlToConvert);
                }
                catch (Exception)
                {
                    Tracer.WebToNativeAccountMigration.Error($"Error occurred while converting to punycode representation for url: {urlToConvert}");
                }
                // Non-ASCII input always ends the migration here, with no consent prompt and no
                // add attempt.
                HandleWebToNativeMigrationBlocked(convertedURL);
                return false;
            }

            // The store URL is preferred for the prompt. The gateway URL is shown only when the
            // store URL is blank.
            string urlToTrust = !string.IsNullOrWhiteSpace(storeUrl) ? storeUrl : gatewayUrl;

            if (!GetUserConsent(urlToTrust))
            {
                return false;
            }

            trustedUrl = urlToTrust;

            Tracer.WebToNativeAccountMigration.Trace($"Closing any existing login flow");
            ExitLoginPage?.Invoke(this, new EventArgs());

            // Opens the store dialogs first when the window is not on screen, so the loading view
            // below is visible.
            if (!hostIndexControl.WindowVisibilityState.IsOnScreen)
            {
                showStoreDialogs?.Invoke();
            }

            Tracer.WebToNativeAccountMigration.Trace($"Switching to loading view");
            hostIndexControl.CurrentView = View.Loading;

            Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Adding the account using store url: {storeUrl} , gateway url: {gatewayUrl}");

            Tracer.WebToNativeAccountMigration.Trace($"Adding the account using store url: {storeUrl} , gateway url: {gatewayUrl}");
            // Subscribed before the request starts, so a fast completion is not missed. Each call
            // to this method adds another subscription.
            onAddAccountWithoutUiComplete += AddAccountWithoutUiComplete;

            if (string.IsNullOrWhiteSpace(storeUrl))
            {
                InvokeAddAccountWithoutUI(gatewayUrl);
            }
            else if (string.IsNullOrWhiteSpace(gatewayUrl))
            {
                InvokeAddAccountWithoutUI(storeUrl);
            }
            else
            {
                // The network location check runs off the calling thread. The method returns true
                // as soon as the add has been started, not when it has succeeded.
                Task.Run(() =>
                {
                    if (NetworkLocationHandler.GetNetworkLocation(storeUrl) == NetworkLocation.Internal)
                    {
                        Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} Adding account using storeUrl as NetworkLocation is internal");
                        Tracer.WebToNativeAccountMigration.Trace($"Adding account using storeUrl as NetworkLocation is internal");
                        InvokeAddAccountWithoutUI(storeUrl);
                    }
                    else
                    {
                        Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} Adding account using gatewayUrl as NetworkLocation is not internal");
                        Tracer.WebToNativeAccountMigration.Trace($"Adding account using gatewayUrl as NetworkLocation is not internal");
                        string url = gatewayUrl;
                        string storeName = GetStoreName(storeUrl);
                        if (!string.IsNullOrWhiteSpace(storeName))
                        {
                            // The store name travels as a fragment on the gateway URL, the same
                            // "gateway#storeName" form that CompareGatewayUrl matches against.
                            url = gatewayUrl + "#" + storeName;
                        }

                        InvokeAddAccountWithoutUI(url);
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// Invokes the addition of the new account without UI.
        /// </summary>
        /// <param name="url"></param>
        private void InvokeAddAccountWithoutUI(string url)
        {
            Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Adding account with url: {url}");
            Tracer.WebToNativeAccountMigration.Trace($"Invoking AddAccountWithoutUI with url: {url}");
            string requestId = controller.AddAccountWithoutUI(url, "false");
            // Overwritten on every call, so only the most recent request is tracked.
            addAccountRequestId = requestId;
        }

        /// <summary>
        /// Method to handle the AddAccountWithoutUiComplete event
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event argument (WebToNativeAddAccountStatus)</param>
        private void AddAccountWithoutUiComplete(object sender, EventArgs e)
        {
            // The cast assumes that every raiser passes a WebToNativeAddAccountStatus. Any other
            // EventArgs throws InvalidCastException.
            WebToNativeAddAccountStatus status = (WebToNativeAddAccountStatus)e;
            if (status.requestId == addAccountRequestId)
            {
                // The handler unsubscribes only when the matching completion arrives. Events for
                // other ids leave it attached.
                onAddAccountWithoutUiComplete -= AddAccountWithoutUiComplete;
                if (status.isSuccess)
                {
                    Tracer.WebToNativeAccountMigration.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} New store Addition was successful");
                    Tracer.WebToNativeAccountMigration.Trace($"New store Addition was successful");
                    LogAnalyticsEvent(CtxAnalyticsConst.LABEL_WEB_TO_NATIVE_ACCOUNT_ADDED);
                }
                else
                {
                    Tracer.WebToNativeAccountMigration.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} New store Addition failed");
                    Tracer.WebToNativeAccountMigration.Error($"New store Addition was not successful");
                    HandleWebToNativeMigrationFailure(trustedUrl);
                }

                // The view is refreshed after both success and failure.
                SwitchView();
            }
        }

        /// <summary>
        /// Method to extract the store name from store discovery
        /// </summary>
        /// <param name="storeUrl">store discovery URL</param>
        /// <returns>store name</returns>
        private string GetStoreName(string storeUrl)
        {
            string storeName = string.Empty;
            try
            {
                // Takes the word characters between a fixed path segment and a trailing
                // "/discovery". Matching is case-sensitive, and anything after "discovery"
                // prevents a match.
                string pattern = @"Obrotro\/(\w+)\/discovery$"; // to extract storeName from a store discovery url
                Match match = Regex.Match(storeUrl, pattern);
                if (match.Success)
                {
                    storeName = match.Groups[1].Value;
                }
                else
                {
                    Tracer.WebToNativeAccountMigration.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                        $"Could not get store name from the store discovery url: {storeUrl}");
                    Tracer.WebToNativeAccountMigration.Error($"Could not get store name from the store discovery url: {storeUrl}");
                }
            }
            catch (Exception ex)
            {
                Tracer.WebToNativeAccountMigration.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityNativeAppMandate} " +
                    $"Error occurred while getting the store name from storeUrl {storeUrl} : {ex.Message}");
                Tracer.WebToNativeAccountMigration.Error($"Error occurred while getting the store name from storeUrl {storeUrl} : {ex.Message}");
            }

            // Returns an empty string when no name is found, and callers treat that as "no store
            // name".
            return storeName;
        }

        /// <summary>
        /// Method to update the current visible store's view. For e.g. updating the landing page  of a Gateway Store if the store dialogs are showing.
        /// </summary>
        protected virtual void SwitchView()
        {
        }

        /// <summary>
        /// Method to handle scenario when a UAG Account is not eligible for migration from web to native. In this case, we log an analytics event and show a pop up to the end user.
        /// </summary>
        /// <param name="punyCodeString">the url which caused the error, converted to punycode.</param>
        protected virtual void HandleWebToNativeMigrationBlocked(string punyCodeString)
        {
        }

        /// <summary>
        /// Method to handle error cases while addition of a Web account as Native failed.
        /// </summary>
        /// <param name="trustedUrl"></param>
        protected virtual void HandleWebToNativeMigrationFailure(string trustedUrl)
        {
        }

        /// <summary>
        /// Virtual method to seek user permission before adding an account.
        /// </summary>
        /// <param name="urlToTrust">url being added</param>
        /// <returns>flag which indicates whether the end user grants permisison or not</returns>
        protected virtual bool GetUserConsent(string urlToTrust)
        {
            // With no override, consent is always granted.
            return true;
        }

        /// <summary>
        /// virtual method to LogAnalyticsEvent.
        /// </summary>
        /// <param name="label">label for the analytics event</param>
        protected virtual void LogAnalyticsEvent(string label)
        {
        }
    }
}
