/*
 * Declares the contracts between the script side of the authentication UI and native C# code,
 * almost entirely in plain strings. IAccountConfigBridge lists the calls that cross that boundary,
 * many as pairs: a request taking an id, and an on…Complete member taking an id plus a response
 * string. IAccountConfigController mirrors most bridge calls with PascalCase names, takes typed
 * arguments and returns typed results in places, and exposes the hosting browser view.
 * IAuthCallImpl and IPostAuthCallImpl each declare a single call: an authenticated
 * delivery-services request, and a post-auth call built from an IPC message and a provider list.
 */
namespace AccountConfig
{
    using System.Collections.Generic;

    using AccountConfigLib;
    using Dazzle.Browsers;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
    using Dazzle.Model;
    using System;

    /// <remarks>
    /// Represents a representation of authentication flow. This includes javascript and C# (native code).
    /// </remarks>
    public interface IAccountConfigBridge
    {
        /// <summary>
        /// The request id comes first here, as in most bridge members, so a later on…Complete call
        /// can carry the same id back.
        /// </summary>
        void fetch(string id, string inputJSON);

        void writeTrace(string traceInfo);

        void startLegacyStoreFlow(string id, string param);

        void shouldAddAccountProceed(string id, string param);

        void onRefreshComplete(string id, string response);

        /// <summary>
        /// Pairs with performGACSDiscovery below, which names its first argument transactionId
        /// rather than id.
        /// </summary>
        void onPerformGACSDiscoveryComplete(string id, string response);

        void accountConfigReady();

        void onWebUIReadyToLoad(string storeDetails);

        void getAccounts(string id);

        void startCloudStoreFlow(string id, string jsonParams);

        void startOnPremStoreFlow(string id, string jsonParams);

        void addSelectedAccount(string requestId, string jsonParams);

        void validatePublicCertChain(string requestId, string certificate);

        void validateCertChainAndPayload(string requestId, string jsonParams);

        void setAddressDiscoveredStoreUrls(string storeUrlWithAddress);

        /// <summary>
        /// Takes the same single string as the non-V2 member above, so both versions have one shape
        /// and can coexist on the bridge.
        /// </summary>
        void setAddressDiscoveredStoreUrlsV2(string storeUrlWithAddress);

        void fetchGACSSettingsV2(string jsonParams);

        void validateConfigSettings(string reqId, string jsonParams);

        void getEmailDiscoveredUrlUsingDNSandDHCP(string reqId, string jsonParams);

        void getAppConfigDiscoveryDocument(string id, string jsonParams);

        void onAddAccountWithoutUIComplete(string id, string response);

        void onGetNetworkLocationComplete(string id, string response);

        void continueMigration();

        void skipMigration();

        void displayCertificate(string displayCertificateParamsJson);

        void switchNativeWebView(string switchNativeWebViewParamsJson);

        void isSwitchViewAllowedOnAuthUI(string reqId);

        void getAllGACSHybridStoresInfo(string id);

        void startAddAccountFlow();

        void switchView(string viewName);

        void onGetAccountsComplete(string id, string accountsList);

        void onCloudStoreComplete(string id, string response);

        /// <summary>
        /// These two members start with an upper-case letter, unlike their neighbours. C# names are
        /// case-sensitive, so callers must use the casing written here.
        /// </summary>
        void AddAccountWithoutUI(string requestId, string addAccountWithoutUIParams);

        void GetNetworkLocation(string requestId, string getNetworkLocationParams);

        void onLegacyStoreComplete(string id, string response);

        void onShouldAddAccountProceedComplete(string id, string response);

        void onIsSwitchViewAllowedonAuthUIComplete(string id, string response);

        void onOnPremStoreComplete(string id, string response);

        void sendAction(string action);

        void performanceMeasure(string jsonParam);

        void showAccounts();

        void doTryAgain();

        /// <summary>
        /// allowCredUi arrives as a string, while the controller's AddAccountWithoutUI takes a
        /// bool, so the text must be converted at that step.
        /// </summary>
        void startDiscoveryRefresh(string transactionId, string discoveryUrl, string allowCredUi);

        void performGACSDiscovery(string transactionId, string performGACSDiscoveryParams);

        void onAddSelectedAccountComplete(string requestId, string payload);

        void onValidatePublicCertChainComplete(string requestId, string payload);

        void onValidateCertChainAndPayloadComplete(string requestId, string payload);

        void closeAddAccountView();

        void onCustomPortalComplete(string id, string response);

        void onValidateConfigSettingsComplete(string reqId, string response);

        void onGetEmailDiscoveredUrlUsingDNSandDHCPComplete(string reqId, string response);

        void onGetAppConfigDiscoveryDocumentComplete(string reqId, string response);

        void startAccountMigrationFlow(string skipCount);

        void onGetAllGACSHybridStoresInfoComplete(string id, string accountsList);
    }

    /// <remarks>Represents C# (native) part of auth flow (communication with JS is over IAccountConfigBridge interface). </remarks>
    public interface IAccountConfigController
    {
        ICtxWebBrowser AccountConfigView { get; set; }

        /// <summary>
        /// Holds request ids as strings. HandleConfigCRResponse takes an int status and a request
        /// id, the same pair of fields as ConfigCRStatusParams.
        /// </summary>
        List<String> PreservedRequestId { get; set; }

        void AccountConfigReady();

        void StartAddAccountFlow();

        /// <summary>
        /// Only configURL and configuredByAdmin are required; configuredByAdmin is a string, not a
        /// bool. Omitted optional arguments default to a null service record id,
        /// isDiscoveredByEmail false and allowCredUi true.
        /// </summary>
        string AddAccountWithoutUI(string configURL, string configuredByAdmin, string serviceRecordId = null, bool isDiscoveredByEmail = false, string sourceAddress = "", bool allowCredUi = true);

        string SelectedAccount
        {
            get;
        }

        void SwitchView(string viewName);

        void GetAccounts(string id);

        void AccountsPopulated(string id, string accountsList);

        void AddStore(EventArgs e);

        /// <summary>
        /// The optional callback takes two strings, the same shape as the id/response pairs on the
        /// bridge. It defaults to null when a caller leaves it out.
        /// </summary>
        void StartCloudStoreFlow(string id, string paramsjson, Action<string, string> callback = null);

        Dictionary<string, string> GetAccountConfigInitData();

        void SendAction(string action);

        void PerformanceMeasure(string eventName, string perfTimeStamp);

        void ShowAccounts();

        void DoTryAgain();

        void CleanExit();

        void SetResponse(string id, string response);

        void CloseAddAccountView();

        /// <summary>
        /// Has an event-handler parameter list but returns string, so it cannot bind to the
        /// void-returning EventHandler delegate without a wrapper.
        /// </summary>
        string StartDiscoveryRefresh(object sender, EventArgs e);

        void OnDiscoveryRefreshComplete(string id, string response);

        /// <summary>
        /// Returns a typed response, whereas the bridge counterpart takes two strings and reports
        /// back through onPerformGACSDiscoveryComplete.
        /// </summary>
        PerformGACSDiscoveryResponse PerformGACSDiscovery(string id, string address, string transactionId = "");

        GetNetworkLocationResponse GetNetworkLocation(string url);

        /// <summary>
        /// Shares its signature with EnableStoreByGACS. The allow type is passed as a string, not
        /// as an enum.
        /// </summary>
        void DisableStoreByGACS(string id, string serviceRecordId, string gacsStoreAllowType);

        void EnableStoreByGACS(string id, string serviceRecordId, string gacsStoreAllowType);

        void OnPerformGACSDiscoveryComplete(string id, string response);

        void OnGetAppConfigDiscoveryDocumentComplete(string id, string response);

        void HandleConfigCRResponse(int status, string requestID);

        void StartLegacyStoreFlow(string id, string jsonParams);

        void ShouldAddAccountProceed(string id, string param);

        void ProcessAccountInfoFromReceiver(string accList);

        void AddSelectedAccount(string requestId, string jsonParams);

        void StartOnPremStoreFlow(string id, string jsonParams, Action<string, string> callback = null);

        void ValidatePublicCertChain(string requestId, string certificate);

        void ValidateCertChainAndPayload(string requestId, string jsonParams);

        void SetAddressDiscoveredStoreUrls(string storeUrlWithAddress);

        void SetAddressDiscoveredStoreUrlsV2(string storeUrlWithAddress);

        void FetchGACSSettingsV2(string jsonParams);

        void OnAddAccountWithoutUIComplete(string id, string response);

        void OnGetNetworkLocationComplete(string id, string response);

        void StartCustomPortalFlow(string id, string jsonParams);

        /// <summary>
        /// Unlike StartDiscoveryRefresh, this returns void, so it fits the EventHandler delegate
        /// shape directly.
        /// </summary>
        void StartCustomPortalFlowCallback(object sender, EventArgs e);

        void AddNewWSAccount();

        void SkipWSMigration();

        void StartAccountMigrationFlow(string skipCount);

        AccountMigration.IAccountMigrationController GetAccountMigrationInstance();

        void MigrateAccountFromWebToNative(IGlobalState state, string storeUrl, string gatewayUrl);

        void ValidateConfigSettings(string reqId, string jsonParams);

        void GetEmailDiscoveredUrlUsingDNSandDHCP(string id, string jsonParams);

        void GetAppConfigDiscoveryDocument(string id, string jsonParams);

        /// <summary>
        /// Declared as a plain member, not through IDisposable, so a using statement cannot be
        /// applied to a reference of this interface type.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Keeps the lower-case name used on the bridge, unlike the other controller members.
        /// </summary>
        void switchNativeWebView(string switchNativeWebViewParamsJson);

        void IsSwitchViewAllowedOnAuthUI(string reqId);

        void GetAllGACSHybridStoresInfo(string id);
    }

    /// <remarks>Represents C# (native) part used for only authentication call.</remarks>
    public interface IAuthCallImpl
    {
        /// <summary>
        /// The bool allowCredUi and the reference URL are passed with the request rather than taken
        /// from controller state.
        /// </summary>
        DSWebResponse PerformAuthenticatedCall(Dazzle.DeliveryServicesClient.DeliveryServices.Requests.DSWebRequest request, bool allowCredUi, string referenceUrl);
    }
}

namespace AccountConfig.GACS
{
    using System.Collections.Generic;

    using Dazzle.Model;

    /// <remarks>Represents C# (native) part used for only Refresh call.</remarks>
    public interface IPostAuthCallImpl
    {
        /// <summary>
        /// Takes a concrete List rather than IList, so callers holding an IList of providers must
        /// convert it first.
        /// </summary>
        string makePostAuthCall(UpdaterServiceUtility.Models.GacsIpcMessage postAuthReqIpcMessage, List<IProvider> providers);
    }
}
