/*
 * Connects the native host to a JavaScript login SDK that runs in two embedded web views, and
 * manages the login window that the SDK drives. Each native request gets a fresh id and is paired
 * with a context object in the shared static requestMap. The request goes out through the
 * main-view bridge. The caller then blocks or awaits until a callback coming back from JavaScript
 * removes that id and completes the context. Token-update events pushed from JavaScript are
 * decrypted and re-raised through EventManager. The login flow saves the host view and visibility
 * on open and restores them on exit. CleanExit and Dispose abort any pending requests and reset
 * the static state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Windows;
using System.Globalization;
using Dazzle.Logger;
using Browsers;
using Dazzle.Browsers;
using Dazzle.Browsers.CustomEventHandler;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Model;

using Shared;
using Dazzle;
using static Dazzle.ConfigUtils;
using Analytics;
using SentryCrashReportingHelper;
using EventManager = Shared.EventManager;

namespace AuthmanLite
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanLiteController : IAuthmanLiteController
    {
        #region Constants
        /// <summary>
        /// These event type strings are compared with the "type" field in dispatchEventToNative.
        /// The two token types are routed to tokenUpdated, the analytics type to logEvent, and any
        /// other type is only traced.
        /// </summary>
        public const string PRIMARY_TOKEN_REFRESH = "aml/tokens/primary/updated";
        public const string OIDC_TOKEN_REFRESH = "aml/tokens/oidc/updated";
        private const string ANALYTICS_TRACKING_EVENT = "aml/analytics/trackevent";
        #endregion

        #region Properties

        /// <summary>
        /// This is the raw flag behind IsAMLWindowOpen. Its getter also requires a live instance
        /// and config support, so reading the property can return false while this flag is still
        /// true.
        /// </summary>
        private static bool isAMLWindowOpen = false;

        /// <summary>
        /// This is assigned only on the non-test constructor path and is used as the friendly name
        /// when the login browser is created.
        /// </summary>
        private readonly string _friendlyName;
        /// <summary>
        /// ShowLoginWindow copies this from the login parameters before the helper runs, because
        /// the helper and OnLoadingStateChanged read it. HideLoginWindow resets it to false.
        /// </summary>
        private bool isGatewayStoreConfig = false;
        /// <summary>
        /// Because this is static and the constructor assigns it only when null, a bridge injected
        /// through SetTestPremise survives construction. Dispose sets it back to null so that the
        /// next controller builds a fresh one.
        /// </summary>
        private static IAuthmanliteMainBridge amlMainBridge;
        private static AuthmanliteLoginBridge amlLoginBridge;
        /// <summary>
        /// This maps each request id to its waiting context. An entry is added before the bridge
        /// call and removed by exactly one completion callback through TryRemove, so a late or
        /// repeated callback for the same id is ignored.
        /// </summary>
        private static ConcurrentDictionary<string, IAMLRequestContext> requestMap;
        /// <summary>
        /// This is captured when the login window opens and sent back with every InformAMLAboutExit
        /// call.
        /// </summary>
        private string webViewType;
        /// <summary>
        /// The login browser and WebLogOffHandler both receive this object. Its transaction-id
        /// header starts empty, and ShowLoginWindowHelper fills it in per login when the view is an
        /// EdgeBrowser.
        /// </summary>
        private BrowserOptions options;
        /// <summary>
        /// This receives the log-off URLs from SetLoggedOffComplete and performs the per-store
        /// identity-provider log-off in ClearState and ClearStateForStore. It raises
        /// WebLogOffCompletedForAllStores when it is done.
        /// </summary>
        private readonly WebLogOffHandler webLogOffHandler;

        /// <summary>
        /// The constructor replaces this unless SetTestPremise injected it, and Dispose sets it to
        /// null.
        /// </summary>
        public static ICTXBrowserFactory browserFactory;

        public ICtxWebBrowser AuthmanliteMainView { get; set; }

        public ICtxWebBrowser AuthmanliteLoginView { get; set; }

        // host index visibility state before login
        private Dazzle.BaseClassLibrary.WindowVisibilityState storedHostWindowVisibilityState;
        /// <summary>
        /// This is captured in ShowLoginWindowHelper before the login page changes the host window.
        /// HideLoginWindow restores it unconditionally, while OnWebLogOffCompletedForAllStores
        /// restores it only when it is non-null.
        /// </summary>
        public WindowVisibilityState StoredHostWindowVisibilityState
        {
            get { return storedHostWindowVisibilityState; }
            set { storedHostWindowVisibilityState = value; }
        }

        private IHostIndexControls hostIndexControl;
        /// <summary>
        /// This is set when the login window opens and passed to InformAMLAboutExit.
        /// ClearFlagAndEventHandler sets it to null, so any exit notification must be sent before
        /// that method is called.
        /// </summary>
        public string referenceUri { get; set; }
        /// <summary>
        /// This holds the view that was current when login opened. HideLoginWindow hands it back to
        /// the host to restore.
        /// </summary>
        public View StoredView;
        public EventBusAML EventBusAML { get; set; }
        public Grids StoredGridBeforeLogin = Grids.MainGrid;
        /// <summary>
        /// Once SetTestPremise sets this to true, it stays true for the process. Every later
        /// constructor then skips building the factory, map, dispatcher and cryptography.
        /// </summary>
        public static bool IsTestInstance = false;
        /// <summary>
        /// UI-side work is marshalled through this in OnLoadingStateChanged and HideLoginWindow.
        /// </summary>
        public static IDispatcher Dispatcher { get; set; }
        /// <summary>
        /// The protection mode is picked in the constructor from the token-storage config, and the
        /// object is handed to the main bridge when that bridge is first created.
        /// </summary>
        public static ICryptography Cryptography;

        /// <summary>
        /// The getter is true only when a controller exists, AuthmanLite is supported, and the flag
        /// was set by a finished login page load. For example, after Dispose sets _instance to null
        /// the getter returns false even if the flag was never cleared.
        /// </summary>
        public static bool IsAMLWindowOpen
        {
            get
            {
                return _instance != null &&
                       Config.AuthmanLiteSupported && isAMLWindowOpen;
            }

            set
            {
                isAMLWindowOpen = value;
            }
        }

        /// <summary>
        /// AuthmanLiteReady sets this to true on a clean initialisation and to false when the ready
        /// notification carries an error.
        /// </summary>
        public bool IsAuthmanLiteReady { get; set; }

        public event EventHandler AuthmanLiteReadyEvent;
        public event EventHandler RefreshFlowTriggeredEvent;
        public event EventHandler UserLoggedInEvent;
        public event EventHandler AMLErrorReceivedEvent;

        public bool IsSilentLoginInProgress { get; set; }

        /// <summary>
        /// When this is true, HideLoginWindow does not raise UserLoggedInEvent after a successful
        /// login.
        /// </summary>
        public static bool IsCurrentProviderAllAccounts;
        /// <summary>
        /// The constructor resets this to false and CleanExit sets it to true. While it is true,
        /// the request methods return an aborted response or false without contacting JavaScript.
        /// </summary>
        public static bool IsShuttingDown;

        /// <summary>
        /// This returns the last constructed controller. It returns null before the first
        /// construction and after Dispose.
        /// </summary>
        public static IAuthmanLiteController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// This must be called before the constructor. Setting IsTestInstance makes the constructor
        /// keep these injected collaborators instead of creating its own.
        /// </summary>
        public static void SetTestPremise(ICTXBrowserFactory factory,
                                          IDispatcher dispatcher,
                                          ConcurrentDictionary<string, IAMLRequestContext> map,
                                          IAuthmanliteMainBridge authmanliteMainBridge,
                                          ICryptography cryptography)
        {
            IsTestInstance = true;
            browserFactory = factory;
            requestMap = map;
            Dispatcher = dispatcher;
            amlMainBridge = authmanliteMainBridge;
            Cryptography = cryptography;
        }

        private static IAuthmanLiteController _instance;

        /// <summary>
        /// A new GUID string per request gives each pending context its own key in requestMap. The
        /// same string is what JavaScript echoes back to the completion callback.
        /// </summary>
        private string GenerateRequestId()
        {
            return Guid.NewGuid().ToString();
        }
        #endregion Properties

        /// <summary>
        /// Builds the login browser, exposes the main bridge on the main view and the login bridge
        /// on the login view, and places the login view in the login grid. It then registers the
        /// controller as the current instance, hooks up web log-off completion, and loads the blank
        /// page.
        /// </summary>
        public AuthmanLiteController(IHostIndexControls wpfRoot,
                                     ICtxWebBrowser mainView,
                                     ICallsToJavascript mainView_comms,
                                     IBrowserEnvironment browserEnvironment,
                                     EventBusAML eventBusAML)
        {
            if (!IsTestInstance)
            {
                browserFactory = new CTXBrowserFactory();
                requestMap = new ConcurrentDictionary<string, IAMLRequestContext>();
                Dispatcher = CurrentDispatcherWrapper.Instance;
                // The tokens are protected with CPAPI only when the config asks for authentication
                // tokens to be stored; otherwise no protection mode is used.
                Cryptography = new Cryptography(Config.StoreAuthenticationTokens ? ProtectionMode.CPAPI : ProtectionMode.None);
                _friendlyName = "AuthmanliteLoginView";
                Tracer.AML.Trace("Initializing authmanLite module...");
            }

            // The transaction header is created with an empty value so that the key already exists
            // when ShowLoginWindowHelper overwrites it for each login.
            options = new BrowserOptions
            {
                interceptUrl = default(BrowserOptions.InterceptURL),
                additionalHeaders = new Dictionary<string, string> { { "Obrotro-TransactionId", string.Empty } }
            };

            AuthmanliteLoginView = browserFactory.GetBrowser(browserEnvironment, _friendlyName, options);
            AuthmanliteMainView = mainView;
            hostIndexControl = wpfRoot;

            EventBusAML = eventBusAML;

            // If mainView is also CEFsharp browser then use it to expose the cefsharp bridge object for passing service tokens
            amlMainBridge = amlMainBridge ?? new AuthmanliteMainBridge(this, mainView_comms, Cryptography);
            // The main view exposes the main bridge to its page under the name "ctxsNative", which
            // is the route JavaScript uses to call the native callbacks in this class.
            AuthmanliteMainView.SetJavaScriptObjectRepository(amlMainBridge, "ctxsNative", true);

            ICallsToJavascript amlLoginBridge_comms = new CallsToJavascript(AuthmanliteLoginView);
            // Like the main bridge, this is created only when no bridge exists yet, so it survives
            // across controllers until Dispose clears it.
            amlLoginBridge = amlLoginBridge ?? new AuthmanliteLoginBridge(this, amlLoginBridge_comms, new DeviceIdHelper());
            // The login page reaches its bridge under the name "external", which keeps it separate
            // from the main view's "ctxsNative" object.
            AuthmanliteLoginView.SetJavaScriptObjectRepository(amlLoginBridge, "external", false);

            // The login view's element is made visible and added to the login grid once, at
            // construction. Which grid is shown is then switched through the host's current view.
            hostIndexControl.InitialiseViewProperties(AuthmanliteLoginView.GetUIElement, Visibility.Visible, false);
            hostIndexControl.AddElementToGrid(AuthmanliteLoginView.GetUIElement, Grids.LoginGrid);

            // Clearing the flag here lets requests run again on a controller created after an
            // earlier CleanExit.
            IsShuttingDown = false;
            // The instance is set before the web log-off handler is built and before the first
            // load, so IsAMLWindowOpen and GetInstance see this controller from then on.
            _instance = this;

            webLogOffHandler = new WebLogOffHandler(this, AuthmanliteLoginView, options);
            webLogOffHandler.WebLogOffCompletedForAllStores += OnWebLogOffCompletedForAllStores;

            // The login view starts on the configured blank URI, so no page is shown until
            // ShowLoginWindowHelper loads a real one.
            AuthmanliteLoginView.LoadURL(Config.AboutBlankURI);
        }

        #region Javascript Calls to native
        /// <summary>
        /// Completes a pending request with the given response. An id that is unknown or was
        /// already removed is ignored, which is why CleanExit can call this for ids that a callback
        /// may be completing at the same moment.
        /// </summary>
        public void SetResponse(string id, IAMLResponse amlResponse)
        {
            Tracer.AML.Trace(TraceKind.Info, "SetResponse called for id : " + id);

            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                context.Response = amlResponse;
                context.GotResponse();
            }
        }

        public void SetLoggedOffComplete(string id, string webLogoffUrlParams)
        {
            try
            {
                // The log-off URLs are recorded before the waiter is released, so ClearState and
                // ClearStateForStore see them when IdpLogOut runs. If parsing throws, the error is
                // logged and the request is still completed, so its waiter is released.
                webLogOffHandler.AddWebLogOffUrls(webLogoffUrlParams);

                Tracer.AML.Trace(TraceKind.Info, "SetLoggedOffComplete called for id : " + id);

                if (requestMap.TryRemove(id, out IAMLRequestContext context))
                {
                    context.GotResponse();
                }
            }
            catch (Exception ex)
            {
                Tracer.AML.Error($"Error occurred while parsing weblogoffparams during SetLoggedOffComplete: {ex}.");

                if (requestMap.TryRemove(id, out IAMLRequestContext context))
                {
                    context.GotResponse();
                }
            }
        }

        /// <summary>
        /// Any exception from the bridge is logged, and an empty string is returned in place of a
        /// token.
        /// </summary>
        public string DecryptSecondaryToken(string ConfigURI, string token)
        {
            try
            {
                return amlMainBridge.Decrypt(ConfigURI, token);
            }
            catch (Exception ex)
            {
                Tracer.AML.Error($"Error occurred while decrypting secondary token : {ex}.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes one token entry as JSON, replaces its encrypted fields with plaintext, and
        /// re-serialises it, or returns an empty string on any missing piece. For example, a
        /// primary entry {"referenceUri":"R","token":"T"} becomes the same JSON with "token" set to
        /// Decrypt("R","T"). An entry without "referenceUri" gives an empty string.
        /// </summary>
        private static string DecryptToken(string response, bool isPrimaryToken)
        {
            // The literal text "null" is treated the same as an absent payload.
            if (string.IsNullOrEmpty(response) || response == "null")
            {
                Tracer.AML.Trace(TraceKind.Debug, $"Token data is not present, IsPrimaryToken: {isPrimaryToken}");
                return string.Empty;
            }

            // Deserialisation errors are not caught here, so they propagate to the caller.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
            if (!dict.ContainsKey("referenceUri"))
            {
                Tracer.AML.Trace(TraceKind.Debug, $"referenceUri key is not present, IsPrimaryToken: {isPrimaryToken}");
                return string.Empty;
            }

            var referenceUri = dict["referenceUri"];
            bool decryptionStatus = true;

            // An empty reference URI marks the result as failed, but decryption is still attempted
            // below. The final check then discards the output.
            if (referenceUri == null || referenceUri == string.Empty)
            {
                Tracer.AML.Trace(TraceKind.Debug, $"Unable to get reference URI from aml response, IsPrimaryToken: {isPrimaryToken}");
                decryptionStatus = false;
            }

            // A primary entry needs only a "token" value. An OIDC entry needs both "accessToken"
            // and "refreshToken", and an OIDC entry missing either one yields an empty result even
            // if the other decrypted.
            if (isPrimaryToken)
            {
                var token = dict.ContainsKey("token") ? dict["token"] : string.Empty;

                if (token == null || token == string.Empty)
                {
                    Tracer.AML.Trace(TraceKind.Debug, "token is either empty or not present in AML response for PrimaryToken");
                    decryptionStatus = false;
                }
                else
                {
                    string primaryToken = amlMainBridge.Decrypt(referenceUri, token);
                    dict["token"] = primaryToken;
                }
            }
            else
            {
                var accessToken = dict.ContainsKey("accessToken") ? dict["accessToken"] : string.Empty;
                if (accessToken == null || accessToken == string.Empty)
                {
                    Tracer.AML.Trace(TraceKind.Debug, "accessToken is either empty or not present in AML response for OIDCToken");
                    decryptionStatus = false;
                }
                else
                {
                    string decryptedAccessStoreToken = amlMainBridge.Decrypt(referenceUri, accessToken);
                    dict["accessToken"] = decryptedAccessStoreToken;
                }

                var refreshToken = dict.ContainsKey("refreshToken") ? dict["refreshToken"] : string.Empty;
                if (refreshToken == null || refreshToken == string.Empty)
                {
                    Tracer.AML.Trace(TraceKind.Debug, "refresh_Token is empty in AML response for OIDCToken");
                    decryptionStatus = false;
                }
                else
                {
                    var decryptedRefreshStoreToken = amlMainBridge.Decrypt(referenceUri, refreshToken);
                    dict["refreshToken"] = decryptedRefreshStoreToken;
                }
            }

            // Callers treat an empty string as a failure. The completion callbacks then fall back
            // to the raw response, and tokenUpdated skips the entry.
            if (decryptionStatus)
            {
                return JsonConvert.SerializeObject(dict);
            }
            else
            {
                return string.Empty;
            }
        }

        /*
         * This execution path is asynchronous (as compared to SendReceive which is synchronous)
         * The call to update the tokens are async. The response is received as part of event
         * handling. We decrypt the token before sending to authstate for updating. This is the
         * responsibility of the native client.
         */
        public void dispatchEventToNative(string event_ToNative)
        {
            // The event must be a JSON object with a "type" field and a "payload" field. Token
            // events also need a "meta" object, which carries the reason.
            JObject jsonResponse = JObject.Parse(event_ToNative);

            var eventType = jsonResponse["type"].ToString();
            var payload = jsonResponse["payload"];

            if (eventType == PRIMARY_TOKEN_REFRESH || eventType == OIDC_TOKEN_REFRESH)
            {
                tokenUpdated(eventType, payload, jsonResponse["meta"]);
            }
            else if (eventType == ANALYTICS_TRACKING_EVENT)
            {
                logEvent(payload.ToString());
            }
            else
            {
                Tracer.AML.Trace(TraceKind.Debug, "Unknown eventtype: " + eventType);
            }
        }

        /// <summary>
        /// These are the only update reasons tokenUpdated accepts. Token updates arriving for any
        /// other reason are dropped without being decrypted.
        /// </summary>
        public const string TOKEN_UPDATED_FROM_LOGIN = "login";
        public const string TOKEN_UDPATED_FROM_REFRESH = "refresh";
        /// <summary>
        /// Decrypts each entry in payload["tokens"] and raises one EventManager event per entry
        /// that succeeds. For example, with reason "refresh" and two OIDC entries where the second
        /// lacks a refreshToken, one OIDCTokenUpdated event is sent and the second failure is only
        /// traced. Entries are handled independently, so one failure does not stop the rest.
        /// </summary>
        private void tokenUpdated(string eventType, JToken payload, JToken meta)
        {
            string cwa_reason = string.Empty;
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(meta.ToString());

            if (dict.ContainsKey("reason"))
            {
                cwa_reason = dict["reason"].ToString();
            }
            else
            {
                Tracer.AML.Trace(TraceKind.Debug, "Token does not contain reason key");
            }

            // A missing reason ends up as an empty string, which fails the check below, so the
            // event is dropped after these traces.
            if (string.IsNullOrEmpty(cwa_reason))
            {
                Tracer.AML.Trace(TraceKind.Debug, "missing token update reason key in token update event");
            }

            // we just handle login and refresh responses
            if (cwa_reason != TOKEN_UPDATED_FROM_LOGIN && cwa_reason != TOKEN_UDPATED_FROM_REFRESH)
            {
                Tracer.AML.Trace(TraceKind.Debug, "Token update reason does not match requirement: " + cwa_reason);
                return;
            }

            if (string.IsNullOrEmpty(eventType))
            {
                Tracer.AML.Trace(TraceKind.Info, "Received a invalid token type when tokens were updated");
                return;
            }

            if (eventType == PRIMARY_TOKEN_REFRESH)
            {
                Tracer.AML.Trace(TraceKind.Info, "Received token update callback for primary token");
                foreach (JToken primaryToken in payload["tokens"])
                {
                    string plaintext_token = DecryptToken(primaryToken.ToString(), true);
                    if (!string.IsNullOrEmpty(plaintext_token))
                    {
                        // pass the decrypted token to authstate for store
                        EventManager.SendEvent("PrimaryTokenUpdated",
                                               null,
                                               new PrimaryTokenUpdateEventArgs(DateTime.Now, plaintext_token));
                    }
                    else
                    {
                        Tracer.AML.Trace(TraceKind.Info, "Primary token decryption failed");
                    }
                }
            }
            else if (eventType == OIDC_TOKEN_REFRESH)
            {
                Tracer.AML.Trace(TraceKind.Info, "Received token update callback for oidc token");
                foreach (JToken oidcToken in payload["tokens"])
                {
                    string plaintext_token = DecryptToken(oidcToken.ToString(), false);
                    if (!string.IsNullOrEmpty(plaintext_token))
                    {
                        // pass the decrypted token to authstate for store
                        EventManager.SendEvent("OIDCTokenUpdated",
                                               null,
                                               new OIDCTokenUpdatedEventArgs(DateTime.Now,
                                                                             plaintext_token));
                    }
                    else
                    {
                        Tracer.AML.Trace(TraceKind.Info, "OIDC token decryption failed");
                    }
                }
            }
            else
            {
                Tracer.AML.Trace(TraceKind.Info, "Unknown token type received in token update callback");
            }
        }

        /// <summary>
        /// A non-empty Properties array is sent with its length through the with-properties call. A
        /// null array makes the ?. comparison false, so it goes through the plain LogEvent call
        /// like an empty array.
        /// </summary>
        private void logEvent(string jsonParams)
        {
            AnalyticsEventParams analyticsEventParams = JsonConvert.DeserializeObject<AnalyticsEventParams>(jsonParams);
            if (analyticsEventParams.Properties?.Length > 0)
            {
                CtxAnalytics.GetAnalytics()
                            .LogEventWithProperties(analyticsEventParams.Category,
                                                    analyticsEventParams.Action,
                                                    analyticsEventParams.Label,
                                                    analyticsEventParams.Value,
                                                    analyticsEventParams.Properties,
                                                    analyticsEventParams.Properties.Length,
                                                    true);
            }
            else
            {
                CtxAnalytics.GetAnalytics().LogEvent(analyticsEventParams.Category,
                                                     analyticsEventParams.Action,
                                                     analyticsEventParams.Label,
                                                     analyticsEventParams.Value);
            }
        }

        /// <summary>
        /// This callback answers getCachedPrimaryTokenEntry. If decryption fails or there is no
        /// cached entry, the raw response text is handed back unchanged. For example, a response of
        /// "null" decrypts to an empty string and is passed through as "null".
        /// </summary>
        public void getCachedPrimaryTokenEntryComplete(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, $"getCachedPrimaryTokenEntryComplete called for id : {id} & reponse is empty? {string.IsNullOrEmpty(response)}");
            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                string decryptedPrimaryToken = DecryptToken(response, true);
                if (decryptedPrimaryToken != null && decryptedPrimaryToken != string.Empty)
                {
                    response = decryptedPrimaryToken;
                }
                var resp = new AMLResponse()
                {
                    Response = response
                };
                context.Response = resp;
                context.GotResponse();
            }
        }

        /// <summary>
        /// The cookie response is returned exactly as JavaScript sent it, without any decryption.
        /// </summary>
        public void getSessionCookieComplete(string id, string response)
        {
            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                var resp = new AMLResponse()
                {
                    Response = response
                };
                context.Response = resp;
                context.GotResponse();
            }
        }

        /// <summary>
        /// The translated URL is passed through unchanged to the thread waiting in
        /// getTranslatedUrl.
        /// </summary>
        public void getTranslatedUrlComplete(string id, string response)
        {
            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                var resp = new AMLResponse()
                {
                    Response = response
                };
                context.Response = resp;
                context.GotResponse();
            }
        }

        /// <summary>
        /// Unlike the other callbacks, the request id travels inside the response JSON. If that
        /// JSON cannot be parsed, the error is only logged and no context is completed.
        /// </summary>
        public void getSecondaryTokenForUrlComplete(string response)
        {
            try
            {
                var amlResponse = JsonConvert.DeserializeObject<AMLResponse>(response);
                if (requestMap.TryRemove(amlResponse.Id, out IAMLRequestContext context))
                {
                    context.Response = amlResponse;
                    context.GotResponse();
                }
            }
            catch (Exception ex)
            {
                Tracer.AML.Error($"Error occurred while parsing response during getSecondaryTokenForUrlComplete: {ex}.");
            }
        }

        /// <summary>
        /// This is the OIDC counterpart of getCachedPrimaryTokenEntryComplete. Both OIDC fields
        /// must decrypt for the plaintext JSON to replace the raw response.
        /// </summary>
        public void getCachedOIDCTokensEntryComplete(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, $"getCachedOIDCTokensEntryComplete called for id : {id} & reponse is empty? {string.IsNullOrEmpty(response)}");
            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                string decryptedPrimaryToken = DecryptToken(response, false);
                if (decryptedPrimaryToken != null && decryptedPrimaryToken != string.Empty)
                {
                    response = decryptedPrimaryToken;
                }
                var resp = new AMLResponse()
                {
                    Response = response
                };
                context.Response = resp;
                context.GotResponse();
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any letter case and turns null into
        /// false. Any other text throws a FormatException before the context is completed.
        /// </summary>
        public void SetLoggedOnState(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, "SetLoggedOnState called for id : " + id);

            if (requestMap.TryRemove(id, out IAMLRequestContext context))
            {
                context.LoggedOnState = Convert.ToBoolean(response);
                context.GotResponse();
            }
        }
        #endregion

        #region Native methods

        //Provided to make synchronous aml SDK calls when native code needs to calls wait until store state is loaded
        //Ex: getCachedPrimaryTokenEntry calls in window restoration
        public IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            // During shutdown the request is refused before it is registered, so no entry is left
            // in requestMap.
            if (IsShuttingDown)
            {
                return new AMLResponse
                {
                    ErrorCode = nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED)
                };
            }

            // Blocking callers build their context with true and the async variants build theirs
            // with false. A caller can also supply its own context.
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            // The context is registered before the bridge call, so a reply that arrives
            // immediately still finds its id.
            requestMap.TryAdd(id, context);

            Tracer.AML.Trace(TraceKind.Info, "SendReceive id : " + id);

            amlMainBridge.SendReceive(requestParamsString, body, headers, id);
            // This blocks the calling thread until a completion callback or CleanExit calls
            // GotResponse on this context.
            context.WaitForResponse();
            return context.Response;
        }

        /// <summary>
        /// Sends a single JSON payload that carries the id instead of separate arguments. The reply
        /// arrives through getSecondaryTokenForUrlComplete, which reads the id back out of the
        /// response.
        /// </summary>
        public IAMLResponse GetSecondaryToken(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse
                {
                    ErrorCode = nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED)
                };
            }

            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);
            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            amlMainBridge.GetSecondaryToken(GetPayloadJson(requestParamsString, body, headers, id));

            context.WaitForResponse();
            return context.Response;
        }

        /// <remarks>
        /// Generate request payload for token fetch call.
        /// The transaction id is added to headers for SSP token fetch, so that fetch calls can be mapped
        /// to specific SSP session or refresh flow.
        /// </remarks>
        private string GetPayloadJson(string rawParams, string body, string headers, string id)
        {
            // The id is embedded in the payload so that the response can be matched to its waiter
            // in requestMap.
            var payload = new SecondaryTokenFetchPayload
            {
                RawParams = rawParams,
                Body = body,
                Headers = headers,
                Id = id,
            };
            var payloadJson = JsonConvert.SerializeObject(payload);
            Tracer.AML.Trace($"Serialized payload for fetching secondary token with id : {id}");
            return payloadJson;
        }

        //Provided to make asynchronous aml SDK calls when we expect that the wait for aml response + other calls is not immediately executed
        //Ex: getCachedPrimaryTokenEntry calls in window restoration
        public async Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse
                {
                    ErrorCode = nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED)
                };
            }

            IAMLRequestContext context = reqContext ?? new AMLRequestContext(false);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            Tracer.AML.Trace(TraceKind.Info, "SendReceiveAsync id : " + id);

            amlMainBridge.SendReceive(requestParamsString, body, headers, id);

            // Awaiting here frees the caller until the completion callback fires, unlike the
            // blocking WaitForResponse in SendReceive.
            return await context.WaitForResponseCompletion();
        }

        //Provided to make asynchronous aml SDK calls with token in url funciton when response may be delayed
        public async Task<IAMLResponse> SendReceiveAsyncWithToken(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse
                {
                    ErrorCode = nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED)
                };
            }

            IAMLRequestContext context = reqContext ?? new AMLRequestContext(false);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            Tracer.AML.Trace(TraceKind.Info, "SendReceiveWithToken id : " + id);

            // Apart from the bridge method called, this follows the same register-then-await
            // sequence as SendReceiveAsync.
            amlMainBridge.SendReceiveWithToken(requestParamsString, body, headers, id);

            return await context.WaitForResponseCompletion();
        }
        #endregion

        #region Login Methods
        /// <summary>
        /// Attached in ShowLoginWindowHelper and removed in ClearFlagAndEventHandler. Only finished
        /// loads do anything, and each finished load while the handler is attached runs the block
        /// again. The UI changes run through the dispatcher because the browser can raise this
        /// event from another thread.
        /// </summary>
        public void OnLoadingStateChanged(object sender, CtxLoadingStateChangedEventArgs args)
        {
            if (!args.IsLoading)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    /* Object changes here to be directly made without binding to avoid switch state timing issues while in restore mode */

                    hostIndexControl.WindowVisibilityState = new WindowVisibilityState
                    {
                        IsOnScreen = true
                    };

                    // Switching to the Login view after forcing the window on screen brings the
                    // login grid into view.
                    hostIndexControl.CurrentView = View.Login;

                    // To record the timestamp for user logged in activity
                    EventManager.SendEvent("LoginPageLoaded", this, new LoginPageLoadedEventArgs(DateTime.Now));
                    Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginPageLoaded, AddAccountFlowFinished events fired");

                    IsAMLWindowOpen = true; //Set the flag so that login is not triggered repeatedly after the page is loaded

                    // Start the tryOfflineBanner timer only in the non-Gateway case, Gateway errors will trigger the banner.
                    if (!isGatewayStoreConfig && Config.SelfServiceMode)
                    {
                        hostIndexControl.StartTryOfflineBannerTimer();
                    }
                }));
            }
        }

        /// <summary>
        /// The gateway flag is stored before the helper runs because the helper reads it when it
        /// decides whether to delete cookies and how to update the login header.
        /// </summary>
        public void ShowLoginWindow(string param)
        {
            SentryCrashReporting.AddBreadCrumb("Deserializing LoginWindowParams",
                                                "SelfService",
                                                SentryCrashReporting.BreadcrumbLevel.Info);
            var loginParams = JsonConvert.DeserializeObject<LoginWindowParams>(param);

            isGatewayStoreConfig = loginParams.isGatewayStore;
            ShowLoginWindowHelper(loginParams.startUrl, loginParams.referenceUri, loginParams.webViewType, loginParams.transactionId);
        }

        /// <summary>
        /// The browser's config URL and handle are updated on every call. Everything else,
        /// including the handlers, saved state and page load, happens only when no login window is
        /// open yet.
        /// </summary>
        private void ShowLoginWindowHelper(string url, string refUri, string webViewType, string transactionId = "")
        {
            AuthmanliteLoginView.ConfigUrl = refUri;
            AuthmanliteLoginView.SspHandle = hostIndexControl.SspHandle;

            if (!IsAMLWindowOpen)
            {
                referenceUri = refUri; //This will be set as refuri on the close call
                // The loading handler is removed again in ClearFlagAndEventHandler. The OIDC
                // completion handler routes to ExitLoginPage with LoginComplete.
                AuthmanliteLoginView.LoadingStateChanged += OnLoadingStateChanged;
                AuthmanliteLoginView.OnOIDCAuthCompleteEvent += OnOIDCAuthCompletedEventArgs;
                this.webViewType = webViewType;

                // The host's view and visibility are captured here, before OnLoadingStateChanged
                // changes them, so that HideLoginWindow can put them back.
                StoredHostWindowVisibilityState = hostIndexControl.WindowVisibilityState;
                StoredView = hostIndexControl.CurrentView;
                SentryCrashReporting.AddBreadCrumb($"Call to ShowLoginWindowHelper with " +
                                                    $"storedView - {StoredView} and " +
                                                    $"visibilityState - {StoredHostWindowVisibilityState}",
                                                    "SelfService",
                                                    SentryCrashReporting.BreadcrumbLevel.Info);
                Tracer.AML.Trace(TraceKind.Info,
                    $"ShowLoginWindowHelper: StoredHostVisibilityState - {StoredHostWindowVisibilityState}, storedView - {StoredView}");


                Tracer.AML.Trace(TraceKind.Info, $"Call to show login window, url : {UrlHandler.GetUrlForLogs(url)}, hostvisibility before login : {StoredHostWindowVisibilityState?.IsOnScreen}");
                Tracer.AML.Trace(TraceKind.Info, $"Current View is : {hostIndexControl.CurrentView}");

                // To record the timestamp for user logged in activity
                EventManager.SendEvent("LoginStarted", this, new LoginStartedEventArgs(DateTime.Now, refUri));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginStarted event fired");

                if (AuthmanliteLoginView is EdgeBrowser browser)
                    browser.browserOptions.additionalHeaders["Obrotro-TransactionId"] = transactionId;

                // Navigation URL recording stays on only for the login session. HideLoginWindow
                // and OnWebLogOffCompletedForAllStores turn it off again.
                AuthmanliteLoginView.RecordNavigationUrls = true;

                // For UF + GSF, AAA to AAC account migration needs to happen for NSC_AAAC
                if (Config.IsUnifiedAuthenticationEnabled && isGatewayStoreConfig)
                    AuthmanliteLoginView.DeleteCookiesWithName("NSC_AAAC", url);

                // The header is updated using the host's visibility at this moment, which is
                // before OnLoadingStateChanged forces the window on screen.
                AuthmanliteLoginView.LoadURL(url);
                hostIndexControl.UpdateLoginHeader(refUri, hostIndexControl.WindowVisibilityState.IsOnScreen, isGatewayStoreConfig);
                SentryCrashReporting.AddBreadCrumb("Login page rendered for url " + UrlHandler.GetUrlForLogs(url),
                                                   "SelfService",
                                                   SentryCrashReporting.BreadcrumbLevel.Info);
            }
        }

        /// <summary>
        /// The completion URL is passed as the state context, so JavaScript receives it through
        /// InformAMLAboutExit before the window is hidden.
        /// </summary>
        private void OnOIDCAuthCompletedEventArgs(object sender, OidcAuthCompletedEventArgs e)
        {
            //Exit login page by closing it with login status(2)
            ExitLoginPage(e.Url, LoginPageAction.LoginComplete);
        }

        /// <summary>
        /// Closes the login session without notifying JavaScript, then blanks the page. The host
        /// visibility is restored only if a login had saved it.
        /// </summary>
        private void OnWebLogOffCompletedForAllStores(object sender, EventArgs eventArgs)
        {
            ClearFlagAndEventHandler();
            AuthmanliteLoginView.LoadURL(Config.AboutBlankURI);

            // Restore to last known host window visibility state if it exists
            if (StoredHostWindowVisibilityState != null)
            {
                hostIndexControl.WindowVisibilityState = StoredHostWindowVisibilityState;
            }

            AuthmanliteLoginView.RecordNavigationUrls = false;
        }

        /// <summary>
        /// Does nothing unless a login window is open. JavaScript is informed while referenceUri is
        /// still set, and only then are the flag and handler cleared.
        /// </summary>
        public void HostWindowClosed(string stateContext)
        {
            if (!IsAMLWindowOpen)
            {
                return;
            }

            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);
            ClearFlagAndEventHandler();
        }

        private void ClearFlagAndEventHandler()
        {
            /* This has to be called only after the response is sent
             * to SPA from HostWindowClosed or plugin won't respond to next login call */
            AuthmanliteLoginView.LoadingStateChanged -= OnLoadingStateChanged;
            IsAMLWindowOpen = false;
            referenceUri = null;
        }

        /// <summary>
        /// Clears the open flag, restores the saved view and visibility, and blanks the page. A
        /// completed login then raises WorkspaceLoadStarted and starts sync, and any other action
        /// raises LoginFailed. This expects a prior ShowLoginWindowHelper, because
        /// StoredHostWindowVisibilityState is read without a null check.
        /// </summary>
        public void HideLoginWindow(LoginPageAction action)
        {
            ClearFlagAndEventHandler();
            /* Aml does not provide account info on login completion
             * where as in classic, the account is sent as part of add account menu click,
             * because of this we are raising event to check if the account needs to be added */
            if (action == LoginPageAction.LoginComplete && !IsCurrentProviderAllAccounts && Config.ConfigAccountFromSelfService)
            {
                UserLoggedInEvent?.Invoke(this, EventArgs.Empty);
            }

            // The view is restored before the page is blanked and visibility is reapplied, so the
            // host leaves the login grid first.
            hostIndexControl.RestoreViewOnLoginWindowClose(StoredView);
            isGatewayStoreConfig = false;

            AuthmanliteLoginView.LoadURL(Config.AboutBlankURI);

            // Restore to last known host window visibility state
            hostIndexControl.WindowVisibilityState = StoredHostWindowVisibilityState;

            Tracer.AML.Trace(TraceKind.Info, "Call to hide login window, hostvisibility after login : " +
                                                    $"{StoredHostWindowVisibilityState.IsOnScreen}");
            Tracer.AML.Trace(TraceKind.Info, $"Current View is : {hostIndexControl.CurrentView}");

            // To record the timestamp for workspace load start
            if (action == LoginPageAction.LoginComplete)
            {
                EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginFinished, WorkspaceLoadStarted events fired");

                // Sync setup is marshalled to the dispatcher, matching the UI updates in
                // OnLoadingStateChanged.
                Dispatcher.Invoke(new Action(() =>
                {
                    hostIndexControl.InitCLSyncController();
                }));
            }
            else // To record the timestamp for user login failed activity
            {
                EventManager.SendEvent("LoginFailed", this, new LoginFailedEventArgs(DateTime.Now));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginFailed event fired");
            }

            AuthmanliteLoginView.RecordNavigationUrls = false;

            SentryCrashReporting.AddBreadCrumb($"Login page closed with status {action}",
                                                "SelfService",
                                                SentryCrashReporting.BreadcrumbLevel.Info);
        }

        /// <summary>
        /// Inform must come before HideLoginWindow, because hiding clears referenceUri and that
        /// value has to reach JavaScript with the exit call.
        /// </summary>
        public void ExitLoginPage(string stateContext, LoginPageAction action)
        {
            if (!IsAMLWindowOpen)
            {
                return;
            }

            Tracer.AML.Trace(TraceKind.Info, "Call to exit login page");
            InformAMLAboutExit(stateContext);
            HideLoginWindow(action);
        }

        /// <summary>
        /// This sends whatever referenceUri and webViewType are current. After
        /// ClearFlagAndEventHandler, referenceUri is null.
        /// </summary>
        public void InformAMLAboutExit(string stateContext)
        {
            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);
        }
        #endregion

        #region Logoff and Authmanlite clean exit methods
        /// <summary>
        /// Blocks synchronously on the clear-storage reply before the first await, then logs off
        /// each given store one after another, and finally deletes all login-view cookies. A null
        /// store list means no identity-provider log-off. Exceptions are logged and not rethrown,
        /// so callers cannot see a failure.
        /// </summary>
        public async Task ClearState(IAMLRequestContext reqContext = null, IReadOnlyCollection<IProvider> stores = null)
        {
            if (IsShuttingDown)
            {
                return;
            }

            try
            {
                Tracer.AML.Trace(TraceKind.Info, "Invoking clearStorage AML");
                string id = GenerateRequestId();
                IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, context);

                amlMainBridge.ClearStorage(id);

                context.WaitForResponse();

                // SetLoggedOffComplete records the log-off URLs before it releases the wait above,
                // so IdpLogOut can already see them here.
                foreach (var store in stores ?? Array.Empty<IProvider>())
                {
                    await webLogOffHandler.IdpLogOut(store);
                }

                Tracer.AML.Trace(TraceKind.Info, "Invoking DeleteCookies");
                DeleteCookies();
            }
            catch (Exception ex)
            {
                Tracer.AML.Trace("Error while clearing state for AML", ex);
            }
        }

        /// <summary>
        /// Logs off one store and waits for SetLoggedOffComplete. When IdpLogOut returns true, the
        /// method returns without deleting cookies here. A null store or a shutdown returns at
        /// once.
        /// </summary>
        public async Task ClearStateForStore(IProvider store, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return;
            }

            if (store == null)
            {
                Tracer.AML.Trace(TraceKind.Debug, "Store is null in ClearStateForStore");
                return;
            }

            try
            {
                Tracer.AML.Trace(TraceKind.Info, "Invoking clearStorage for store " + store.ConfigURL);

                string id = GenerateRequestId();
                IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, context);

                amlMainBridge.LogOff(id, store.ConfigURL);

                context.WaitForResponse();

                if (await webLogOffHandler.IdpLogOut(store))
                {
                    return;
                }

                Tracer.AML.Trace(TraceKind.Info, "Invoking DeleteCookies");
                DeleteCookies();
            }
            catch (Exception ex)
            {
                Tracer.AML.Trace($"Error while clearing state for AML: {ex}");
            }
        }

        /// <summary>
        /// Sets the shutdown flag first so that new requests are refused. It then completes every
        /// pending context with one shared aborted response, releasing all blocked and awaiting
        /// callers. Keys returns a snapshot, so SetResponse can remove entries during the loop.
        /// </summary>
        public void CleanExit()
        {
            AuthmanLiteReadyEvent = null; // detach from the event
            IsShuttingDown = true;
            Tracer.AML.Trace("CleanExit was called - aborting all pending requests ...");
            var amlResponse = new AMLResponse() { ErrorCode = nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED) };
            foreach (string id in requestMap.Keys)
            {
                SetResponse(id, amlResponse);
            }
        }
        #endregion

        #region AML methods to be called from classic native side
        /// <summary>
        /// Returns false during shutdown. Otherwise it blocks until SetLoggedOnState supplies the
        /// parsed boolean for this id.
        /// </summary>
        public bool IsLoggedOnToAuthService(string tokenServiceUrl, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return false;
            }
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);
            amlMainBridge.IsLoggedOnToAuthService(tokenServiceUrl, id);
            context.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"IsLoggedOnToAuthService id : {id}, logged on to store: {tokenServiceUrl} with status: {context.LoggedOnState}");

            return context.LoggedOnState;
        }

        /// <summary>
        /// Blocks until getCachedPrimaryTokenEntryComplete answers. The returned string is the
        /// decrypted JSON, or the raw response if decryption produced nothing.
        /// </summary>
        public string getCachedPrimaryTokenEntry(string tokenMessage, IAMLRequestContext reqContext = null)
        {
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);
            amlMainBridge.GetCachedPrimaryTokenEntry(id, tokenMessage);
            context.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"response received for getCachedPrimaryTokenEntry request with id : {id}");

            return context.Response.Response;
        }

        /// <summary>
        /// The URL is wrapped as {"url": url} JSON, and the reply text comes back unchanged through
        /// getSessionCookieComplete.
        /// </summary>
        public string getSessionCookie(string url, IAMLRequestContext requestContext = null)
        {
            IAMLRequestContext context = requestContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            var payload = new Dictionary<string, string>() { { "url", url } };

            var payloadStr = JsonConvert.SerializeObject(payload);

            amlMainBridge.getSessionCookie(id, payloadStr);
            context.WaitForResponse();

            return context.Response.Response;
        }

        /// <summary>
        /// Uses the same wrapping and blocking pattern as getSessionCookie; the reply arrives
        /// through getTranslatedUrlComplete.
        /// </summary>
        public string getTranslatedUrl(string url, IAMLRequestContext requestContext = null)
        {
            IAMLRequestContext context = requestContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            var payload = new Dictionary<string, string>() { { "url", url } };

            var payloadStr = JsonConvert.SerializeObject(payload);

            amlMainBridge.getTranslatedUrl(id, payloadStr);
            context.WaitForResponse();

            return context.Response.Response;
        }

        /// <summary>
        /// Blocks until getCachedOIDCTokensEntryComplete answers, and returns decrypted OIDC JSON
        /// or the raw response.
        /// </summary>
        public string getCachedOIDCTokensEntry(string tokenMessage, IAMLRequestContext reqContext = null)
        {
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);

            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);
            amlMainBridge.getCachedOIDCTokensEntry(id, tokenMessage);
            context.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"response received for getCachedOIDCTokensEntry request with id : {id}");

            return context.Response.Response;
        }

        /// <summary>
        /// Does not wait for an answer. The registered context stays in requestMap until a
        /// completion callback removes its id or CleanExit aborts it.
        /// </summary>
        public void StorePrimaryTokenInAML(string token, IAMLRequestContext reqContext = null)
        {
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);
            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);

            amlMainBridge.storePrimaryTokenEntry(id, token);

            Tracer.AML.Trace(TraceKind.Info, $"Primary token to be stored has been sent to AML with id : {id}");
        }

        /// <summary>
        /// Like StorePrimaryTokenInAML, this returns as soon as the token has been handed to the
        /// bridge.
        /// </summary>
        public void StoreOIDCTokenInAML(string token, IAMLRequestContext reqContext = null)
        {
            IAMLRequestContext context = reqContext ?? new AMLRequestContext(true);
            string id = GenerateRequestId();
            requestMap.TryAdd(id, context);
            amlMainBridge.storeOIDCTokensEntry(id, token);

            Tracer.AML.Trace(TraceKind.Info, $"OIDC token to be stored has been sent to AML with id : {id}");
        }

        /// <summary>
        /// A notification carrying an error marks the SDK as not ready and raises
        /// AMLErrorReceivedEvent with the same arguments. A null argument, or one without an error,
        /// marks the SDK ready and raises AuthmanLiteReadyEvent.
        /// </summary>
        public void AuthmanLiteReady(AuthmanLiteReadyEventArgs authmanLiteReadyEventArgs)
        {
            Tracer.AML.Trace($"Inside AuthmanLiteReady");

            if (authmanLiteReadyEventArgs != null && authmanLiteReadyEventArgs.Error != null)
            {
                Tracer.AML.Error($"Error from AML received: {authmanLiteReadyEventArgs.Error.ErrorMessage} {authmanLiteReadyEventArgs.Error.ErrorCode}");
                SentryCrashReporting.AddBreadCrumb($"{AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_WEBVIEW_RESTART} is Requested.",
                                                   "AML",
                                                   SentryCrashReporting.BreadcrumbLevel.Info);
                IsAuthmanLiteReady = false;
                AMLErrorReceivedEvent?.Invoke(this, authmanLiteReadyEventArgs);
                return;
            }

            Tracer.AML.Trace("Authmanlite SDK is initialized with storage");
            SentryCrashReporting.AddBreadCrumb("Authmanlite SDK is initialized with storage",
                                                "SelfService",
                                                SentryCrashReporting.BreadcrumbLevel.Info);
            IsAuthmanLiteReady = true;
            AuthmanLiteReadyEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Records the end of the refresh flow and the start of the workspace load, then raises
        /// RefreshFlowTriggeredEvent with the store and id.
        /// </summary>
        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            Tracer.AML.Trace(TraceKind.Info, $"Refresh Token Flow Triggered with id : {id}, for store : {referenceUri}");

            EventManager.SendEvent("RefreshTokenFlowFinished", this, new RefreshTokenFlowFinishedEventArgs(referenceUri, DateTime.Now));
            // To record the timestamp for workspace load start
            EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
            Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": RefreshTokenFlowFinished, WorkspaceLoadStarted events fired");

            RefreshFlowTriggeredEvent?.Invoke(this, new RefreshFlowTriggeredEventArgs(referenceUri, id));
        }

        /// <summary>
        /// The account info is forwarded without a request id, so nothing is registered or awaited.
        /// </summary>
        public void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null)
        {
            amlMainBridge.SetStoreConfiguration(accountInfo);
        }

        public void NetworkAvailabilityChanged(IAMLRequestContext reqContext = null)
        {
            amlMainBridge.NetworkAvailabilityChanged();
        }

        /// Clears all cookies in the browser cache
        public void DeleteCookies()
        {
            AuthmanliteLoginView.DeleteCookies();
        }

        /// <summary>
        /// Builds the string-only settings map used to initialise the SDK. Boolean settings are
        /// written with ToString, which gives "True" or "False". Registry-backed values fall back
        /// to the given defaults.
        /// </summary>
        public Dictionary<string, string> GetAMLInitData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>{
                {"primaryTokenLifetime", Config.AMLPrimaryTokenValidity},
                {"secondaryTokenLifetime", Config.AMLSecondaryTokenValidity},
                {"primaryTokenLifetimeOnPrem", GetRegistryValueFromAuthManRegistry(Config.AMLPrimaryTokenValidityOnPremKey, Config.AMLPrimaryTokenValidityDefaultValueOnPrem)},
                {"secondaryTokenLifetimeOnPrem", GetRegistryValueFromAuthManRegistry(Config.AMLSecondaryTokenValidityOnPremKey, Config.AMLSecondaryTokenValidityDefaultValueOnPrem)},
                {"rememberUsername", GetRegistryValueFromAuthManRegistry(Config.RememberUsernameRegKey, Config.RememberUsernameDefaultValue)},
                {"savePasswordMode", GetRegistryValueFromAuthManRegistry(Config.SavePasswordModeRegKey, Config.SavePasswordModeDefaultValue, AuthManRegistryPrecedence.OnlyAdmin)},
                {"httpBasicAuthEnabled", GetRegistryValueFromAuthManRegistry(Config.HttpBasicAuthEnabledRegKey, "", AuthManRegistryPrecedence.AdminOverUser, false, Config.HttpBasicProtocolSubKey)},
                {"connectionSecurityMode", GetRegistryValueFromAuthManRegistry(Config.ConnectionSecurityModeRegKey)},
                {"protocolOrder", GetRegistryValueFromAuthManRegistry(Config.ProtocolOrderKey, isMultiStringValue: true)},
                {"longLivedTokenSupport", Config.LongLivedTokenSupport.ToString()},
                {"platform", Config.Platform},
                {"saveTokens", Config.StoreAuthenticationTokens.ToString()},
                { "compressedGroupsEnabled", Config.IsCompressedGroupEnabled.ToString() },
                { "locale", CultureInfo.CurrentCulture.Name },
                { "isUnifiedAuthenticationEnabled", Config.IsUnifiedAuthenticationEnabled.ToString() },
                { "uiInactivityTimeoutInSeconds", GetUIInactivityTimeOutInSeconds().ToString() },
                { "isDSAuthResiliencyEnabled", Config.IsDSAuthResiliencyEnabled.ToString() }
                };
            return data;
        }

        /// <summary>
        /// Reads a TimeSpan string and returns its total seconds. For example, "00:15:00" gives
        /// 900. A value that TimeSpan.Parse rejects throws, and the exception propagates out of
        /// GetAMLInitData.
        /// </summary>
        private double GetUIInactivityTimeOutInSeconds()
        {
            // Convert a string format TimeSpan "hh:mm:ss" to TimeSpan object.
            TimeSpan timeSpan = TimeSpan.Parse(GetRegistryValueFromAuthManRegistry(Config.AMLUIInActivityTimeoutOnPremKey, Config.AMLUIInActivityTimeoutDefaultValue, AuthManRegistryPrecedence.OnlyAdmin));

            return timeSpan.TotalSeconds;
        }
        #endregion
        /// <summary>
        /// CleanExit runs first so that every waiter is released while requestMap still exists. The
        /// static collaborators and bridges are then cleared so that a later constructor rebuilds
        /// them. Setting _instance to null also makes IsAMLWindowOpen read false.
        /// </summary>
        public void Dispose()
        {
            CleanExit();
            hostIndexControl.RemoveElementFromGrid(Grids.LoginGrid);
            browserFactory = null;
            requestMap = null;
            Dispatcher = null;
            Cryptography = null;
            AuthmanliteLoginView.CloseBrowser();
            amlMainBridge = null;
            amlLoginBridge = null;
            AMLErrorReceivedEvent = null;
            webLogOffHandler.WebLogOffCompletedForAllStores -= OnWebLogOffCompletedForAllStores;
            webLogOffHandler.Dispose();
            _instance = null;
        }
    }
}
