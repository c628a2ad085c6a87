/*
 * Exposes a COM-visible object to a hosted web page and carries calls both ways. Most page calls
 * are forwarded unchanged to the controller, together with their request id and JSON text.
 * Native-to-page methods pass their arguments through Invoke to the page function of the same
 * name. A few page calls are handled here instead: fetch runs an HTTP request and answers through
 * fetchComplete with the caller's id; onWebUIReadyToLoad fills the shared account details and then
 * switches the host's view.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Browsers;
using Dazzle.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    /// <summary>
    /// The script object "accountConfigNative": the page calls the methods of the account flow by
    /// these names, and the controller's replies and requests go to the page's functions of the
    /// same names (through callsToJs).
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AccountConfigBridge : IAccountConfigBridge
    {
        /// <summary>
        /// Receives every page call except fetch, writeTrace, onWebUIReadyToLoad and
        /// displayCertificate. For performanceMeasure the bridge first parses the JSON.
        /// </summary>
        private readonly IAccountConfigController controller;
        /// <summary>
        /// The only path back to the page; it is used only through Invoke.
        /// </summary>
        private readonly ICallsToJavascript callsToJs;
        /// <summary>
        /// Written by onWebUIReadyToLoad and never read by the bridge, so whoever else holds this
        /// object sees the last store the page reported.
        /// </summary>
        private readonly IAccountDetails accountDetails;
        /// <summary>
        /// Only its CurrentView is touched, and only by onWebUIReadyToLoad.
        /// </summary>
        private readonly IHostIndexControls hostIndexControl;

        /// <summary>
        /// No argument is checked for null. A null controller surfaces as a NullReferenceException
        /// on the first forwarded page call. A null callsToJs fails inside Invoke, where the error
        /// is traced and not thrown.
        /// </summary>
        public AccountConfigBridge(IAccountConfigController controller, ICallsToJavascript callsToJavascript, IAccountDetails accountDetails, IHostIndexControls hostIndexControl)
        {
            this.controller = controller;
            callsToJs = callsToJavascript;
            this.accountDetails = accountDetails;
            this.hostIndexControl = hostIndexControl;
        }

        #region Page to native

        /// <summary>An HTTP request made natively for the page; the result goes to fetchComplete.</summary>
        public async void fetch(string id, string inputJSON)
        {
            // async void: a failure is logged here, as nothing can catch it above.
            try
            {
                // Malformed JSON throws here and is caught below, so the page receives no
                // fetchComplete at all for that id.
                var fetchParams = JsonConvert.DeserializeObject<FetchParams>(inputJSON);
                // The page's call returns at this await, before the request completes;
                // fetchComplete arrives later and carries the same id, which lets the page match
                // it to its request.
                var result = await HTTPFetch.Fetch(fetchParams);
                // The result is serialized so the page receives JSON text, not an object.
                Invoke("fetchComplete", id, JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                // Errors in deserializing, fetching or serializing land here on the AccountConfig
                // trace. Failures of the script call itself are caught inside Invoke and go to the
                // Web trace instead.
                Tracer.AccountConfig.Error(ex, "Error in the page's fetch {0}", id);
            }
        }

        public void writeTrace(string traceInfo)
        {
            // The "[page] " prefix separates lines that come from script from native lines in the
            // same trace.
            Tracer.AccountConfig.Trace("[page] " + traceInfo);
        }

        /// <summary>
        /// The forwarders pass the id and raw JSON through without parsing; reading the JSON and
        /// any reply are left to the controller.
        /// </summary>
        public void startLegacyStoreFlow(string id, string param) => controller.StartLegacyStoreFlow(id, param);

        public void shouldAddAccountProceed(string id, string param) => controller.ShouldAddAccountProceed(id, param);

        /// <summary>
        /// The script name differs from the controller method (onRefreshComplete to
        /// OnDiscoveryRefreshComplete), so searching by one name will not find the other.
        /// </summary>
        public void onRefreshComplete(string id, string response) => controller.OnDiscoveryRefreshComplete(id, response);

        public void onPerformGACSDiscoveryComplete(string id, string response) => controller.OnPerformGACSDiscoveryComplete(id, response);

        public void accountConfigReady() => controller.AccountConfigReady();

        /// <summary>The page has a store to show: the web UI becomes the current view.</summary>
        public void onWebUIReadyToLoad(string storeDetails)
        {
            // A null argument becomes "{}" so that deserialization still yields an object. The
            // text "null" yields a null details object, and the ?. accesses below then clear all
            // four fields. Malformed JSON throws back to the page before anything is changed.
            var details = JsonConvert.DeserializeObject<AccountDetails>(storeDetails ?? "{}");
            // All four fields are overwritten on every call, so a store that omits a field clears
            // the earlier value.
            accountDetails.storeName = details?.storeName;
            accountDetails.storeID = details?.storeID;
            accountDetails.storeURL = details?.storeURL;
            accountDetails.ctxAccountId = details?.ctxAccountId;
            // The details are set first, so they are already in place when the view switches.
            hostIndexControl.CurrentView = View.WebUIView;
        }

        public void getAccounts(string id) => controller.GetAccounts(id);

        public void startCloudStoreFlow(string id, string jsonParams) => controller.StartCloudStoreFlow(id, jsonParams);

        public void startOnPremStoreFlow(string id, string jsonParams) => controller.StartOnPremStoreFlow(id, jsonParams);

        public void addSelectedAccount(string requestId, string jsonParams) => controller.AddSelectedAccount(requestId, jsonParams);

        public void validatePublicCertChain(string requestId, string certificate) => controller.ValidatePublicCertChain(requestId, certificate);

        public void validateCertChainAndPayload(string requestId, string jsonParams) => controller.ValidateCertChainAndPayload(requestId, jsonParams);

        public void setAddressDiscoveredStoreUrls(string storeUrlWithAddress) => controller.SetAddressDiscoveredStoreUrls(storeUrlWithAddress);

        public void setAddressDiscoveredStoreUrlsV2(string storeUrlWithAddress) => controller.SetAddressDiscoveredStoreUrlsV2(storeUrlWithAddress);

        public void fetchGACSSettingsV2(string jsonParams) => controller.FetchGACSSettingsV2(jsonParams);

        public void validateConfigSettings(string reqId, string jsonParams) => controller.ValidateConfigSettings(reqId, jsonParams);

        public void getEmailDiscoveredUrlUsingDNSandDHCP(string reqId, string jsonParams) => controller.GetEmailDiscoveredUrlUsingDNSandDHCP(reqId, jsonParams);

        public void getAppConfigDiscoveryDocument(string id, string jsonParams) => controller.GetAppConfigDiscoveryDocument(id, jsonParams);

        public void onAddAccountWithoutUIComplete(string id, string response) => controller.OnAddAccountWithoutUIComplete(id, response);

        public void onGetNetworkLocationComplete(string id, string response) => controller.OnGetNetworkLocationComplete(id, response);

        /// <summary>
        /// The script names differ from the controller's: continueMigration calls AddNewWSAccount,
        /// and skipMigration calls SkipWSMigration.
        /// </summary>
        public void continueMigration() => controller.AddNewWSAccount();

        public void skipMigration() => controller.SkipWSMigration();

        /// <summary>The page asks to show a store's certificate ({certificate}); it is written to the trace.</summary>
        public void displayCertificate(string displayCertificateParamsJson)
        {
            // A missing "certificate" key gives null, which the concatenation below prints as
            // nothing after the prefix. Text that is not a JSON object makes Parse throw back to
            // the page.
            var certificate = JObject.Parse(displayCertificateParamsJson)["certificate"]?.ToString();
            Tracer.AccountConfig.Trace("Certificate to display: " + certificate);
        }

        public void switchNativeWebView(string switchNativeWebViewParamsJson) => controller.switchNativeWebView(switchNativeWebViewParamsJson);

        public void isSwitchViewAllowedOnAuthUI(string reqId) => controller.IsSwitchViewAllowedOnAuthUI(reqId);

        public void getAllGACSHybridStoresInfo(string id) => controller.GetAllGACSHybridStoresInfo(id);

        public void sendAction(string action) => controller.SendAction(action);

        /// <summary>{eventName, perfTimeStamp}: a timing the page measured.</summary>
        public void performanceMeasure(string jsonParam)
        {
            var measure = JObject.Parse(jsonParam);
            // A missing key casts to null and is passed on as null. A numeric perfTimeStamp such
            // as 1234.5 arrives as the string "1234.5".
            controller.PerformanceMeasure((string)measure["eventName"], (string)measure["perfTimeStamp"]);
        }

        public void showAccounts() => controller.ShowAccounts();

        public void doTryAgain() => controller.DoTryAgain();

        public void closeAddAccountView() => controller.CloseAddAccountView();

        #endregion

        #region Native to page

        /// <summary>
        /// From here on, each string is the name of a page function and must match it character for
        /// character, including case.
        /// </summary>
        public void startAddAccountFlow() => Invoke("startAddAccountFlow");

        public void switchView(string viewName) => Invoke("switchView", viewName);

        public void onGetAccountsComplete(string id, string accountsList) => Invoke("onGetAccountsComplete", id, accountsList);

        public void onCloudStoreComplete(string id, string response) => Invoke("onCloudStoreComplete", id, response);

        /// <summary>
        /// These two script names begin with a capital letter, unlike the other script names here.
        /// </summary>
        public void AddAccountWithoutUI(string requestId, string addAccountWithoutUIParams) => Invoke("AddAccountWithoutUI", requestId, addAccountWithoutUIParams);

        public void GetNetworkLocation(string requestId, string getNetworkLocationParams) => Invoke("GetNetworkLocation", requestId, getNetworkLocationParams);

        public void onLegacyStoreComplete(string id, string response) => Invoke("onLegacyStoreComplete", id, response);

        public void onShouldAddAccountProceedComplete(string id, string response) => Invoke("onShouldAddAccountProceedComplete", id, response);

        /// <summary>
        /// This name has a lowercase "on" before AuthUI, while the page-to-native
        /// isSwitchViewAllowedOnAuthUI uses a capital; each string must match the page's function
        /// as written.
        /// </summary>
        public void onIsSwitchViewAllowedonAuthUIComplete(string id, string response) => Invoke("onIsSwitchViewAllowedonAuthUIComplete", id, response);

        public void onOnPremStoreComplete(string id, string response) => Invoke("onOnPremStoreComplete", id, response);

        /// <summary>
        /// allowCredUi goes to the page as a string, not a boolean.
        /// </summary>
        public void startDiscoveryRefresh(string transactionId, string discoveryUrl, string allowCredUi) => Invoke("startDiscoveryRefresh", transactionId, discoveryUrl, allowCredUi);

        public void performGACSDiscovery(string transactionId, string performGACSDiscoveryParams) => Invoke("performGACSDiscovery", transactionId, performGACSDiscoveryParams);

        public void onAddSelectedAccountComplete(string requestId, string payload) => Invoke("onAddSelectedAccountComplete", requestId, payload);

        public void onValidatePublicCertChainComplete(string requestId, string payload) => Invoke("onValidatePublicCertChainComplete", requestId, payload);

        public void onValidateCertChainAndPayloadComplete(string requestId, string payload) => Invoke("onValidateCertChainAndPayloadComplete", requestId, payload);

        public void onCustomPortalComplete(string id, string response) => Invoke("onCustomPortalComplete", id, response);

        public void onValidateConfigSettingsComplete(string reqId, string response) => Invoke("onValidateConfigSettingsComplete", reqId, response);

        public void onGetEmailDiscoveredUrlUsingDNSandDHCPComplete(string reqId, string response) => Invoke("onGetEmailDiscoveredUrlUsingDNSandDHCPComplete", reqId, response);

        public void onGetAppConfigDiscoveryDocumentComplete(string reqId, string response) => Invoke("onGetAppConfigDiscoveryDocumentComplete", reqId, response);

        public void startAccountMigrationFlow(string skipCount) => Invoke("startAccountMigrationFlow", skipCount);

        public void onGetAllGACSHybridStoresInfoComplete(string id, string accountsList) => Invoke("onGetAllGACSHybridStoresInfoComplete", id, accountsList);

        #endregion

        /// <summary>
        /// A call without arguments passes an empty array, as startAddAccountFlow does. Nothing is
        /// returned, so a native-to-page method cannot report whether the page was reached.
        /// </summary>
        private void Invoke(string name, params object[] args)
        {
            try
            {
                callsToJs.invokeScriptAsync(name, args);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the script call are traced here and swallowed, so callers
                // of native-to-page methods never see a failure.
                Tracer.Web.Error(ex, "Error calling web script {0}", name);
            }
        }
    }
}
