using Dazzle.Logger;
using System;
using System.Collections.Generic;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.AuthConfigWrapper;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Utility;

using Dazzle.Browsers;

using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScriptingHelper;
using System.Collections.Concurrent;
using System.Threading.Tasks;
// ReSharper disable InconsistentNaming

namespace AuthmanLite
{
    /// <summary>
    /// Facilitates API invocations into AuthManager microapp code for the purpose of logging in the user
    /// to the AuthManager microapp.
    /// </summary>
    /// <remarks>
    /// This class facilitates AuthManager login in the following mode(s)
    /// (i) Workspace headless mode : There is no login window present, the controller uses th specified URL on the application behalf
    /// </remarks>
    public interface IAuthmanLiteController
    {
        ICtxWebBrowser AuthmanliteLoginView { get; set; }
        EventBusAML EventBusAML { get; set; }
        WindowVisibilityState StoredHostWindowVisibilityState { get; set; }
        bool IsAuthmanLiteReady { get; set; }
        /// <summary>
        /// The bridge queues script calls on this event until AuthmanLite signals it is ready.
        /// </summary>
        event EventHandler AuthmanLiteReadyEvent;
        event EventHandler RefreshFlowTriggeredEvent;
        event EventHandler UserLoggedInEvent;
        event EventHandler AMLErrorReceivedEvent;

        string referenceUri { get; set; }
        bool IsSilentLoginInProgress { get; set; }

        /// <summary>
        /// Clears AML cookies and token information from local storage
        /// </summary>
        /// <returns></returns>
        Task ClearState(IAMLRequestContext reqContext = null, IReadOnlyCollection<IProvider> stores = null);
        Task ClearStateForStore(IProvider store, IAMLRequestContext reqContext = null);

        /// <summary>
        /// Releases any resources acquired by the
        /// </summary>
        void HideLoginWindow(LoginPageAction action = LoginPageAction.None);

        /// <summary>
        /// Deletes cookies in AuthmanLite instance
        /// </summary>
        void DeleteCookies();

        /// <summary>
        /// Send request to AuthmanLite web view synchronously, wait for AuthmanLite to return the response
        /// </summary>
        /// <param name="requestParamsString">RequestParams returned by the gateway via AuthState object, this might contain URL or Host element</param>
        /// <returns></returns>
        IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        IAMLResponse GetSecondaryToken(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null);
        /// <summary>
        /// Send request to AuthmanLite web view asynchronously, wait for AuthmanLite to return the response
        /// </summary>
        /// <param name="requestParamsString">RequestParams returned by the gateway via AuthState object, this might contain URL or Host element</param>
        /// <returns></returns>
        Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        Task<IAMLResponse> SendReceiveAsyncWithToken(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        /// <summary>
        /// Launches the login window
        /// </summary>
        void ShowLoginWindow(string param);

        /// <summary>
        /// Sets response from AuthmanLite, this will be called when login window is presented
        /// </summary>
        void SetResponse(string id, IAMLResponse amlResponse);

        void ExitLoginPage(string stateContext, LoginPageAction action);

        /// <summary>
        /// webLogoffUrlParams is the JSON mapping each store URL to an object with a "weblogoffUrl"
        /// field.
        /// </summary>
        void SetLoggedOffComplete(string id, string webLogoffUrlParams);

        void SetLoggedOnState(string id, string response);

        bool IsLoggedOnToAuthService(string tokenServiceUrl, IAMLRequestContext reqContext = null);

        void CleanExit();

        void HostWindowClosed(string stateContext);

        void AuthmanLiteReady(AuthmanLiteReadyEventArgs authmanLiteReadyEventArgs);

        void RefreshTokenFlowTriggered(string referenceUri, string id);

        void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null);

        void NetworkAvailabilityChanged(IAMLRequestContext reqContext = null);

        Dictionary<string, string> GetAMLInitData();
        void Dispose();

        void InformAMLAboutExit(string stateContext);
        void dispatchEventToNative(string event_ToNative);


        void getCachedPrimaryTokenEntryComplete(string id, string response);
        void getSessionCookieComplete(string id, string url);
        void getTranslatedUrlComplete(string id, string url);
        void getSecondaryTokenForUrlComplete(string response);

        /// <summary>
        /// Returns the cached entry as a string, answered through
        /// getCachedPrimaryTokenEntryComplete.
        /// </summary>
        string getCachedPrimaryTokenEntry(string tokenMessage, IAMLRequestContext reqContext = null);

        void getCachedOIDCTokensEntryComplete(string id, string response);
        string getCachedOIDCTokensEntry(string tokenMessage, IAMLRequestContext reqContext = null);
        string getSessionCookie(string url, IAMLRequestContext reqContext = null);
        string getTranslatedUrl(string url, IAMLRequestContext reqContext = null);
        void StorePrimaryTokenInAML(string token, IAMLRequestContext reqContext = null);
        void StoreOIDCTokenInAML(string token, IAMLRequestContext reqContext = null);
        string DecryptSecondaryToken(string ConfigURI, string token);
    }
}
