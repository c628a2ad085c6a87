/*
 * Exposes a COM-visible object that page script calls into, and sends commands back to that
 * script. Inbound calls are mostly forwarded to the IAuthmanLiteController parent, with JSON
 * parsed first where the parent needs typed data. Outbound commands go through SendtoAuthmanLite,
 * which holds them until the parent reports AuthmanLite ready, and then through InvokeScriptOnAML,
 * the one place that calls invokeScriptAsync. The encryption helpers wrap ICryptography with a
 * fixed GUID. The file also defines the data classes passed over this bridge, and EventBusAML,
 * which routes typed events from script to native delegates.
 */
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Logger.CDF;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScriptingHelper;
using static AuthmanLite.EventBusAML;

using System.Diagnostics;
using System.Runtime.InteropServices;
using Dazzle.BaseClassLibrary.AuthConfigWrapper;
using Dazzle.BaseClassLibrary.ProxyDetect;

namespace AuthmanLite
{
    /// <summary>
    /// The AutoDual class interface exposes the public methods to script by name, so renaming a
    /// public method here changes what the page script has to call.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanliteMainBridge : IAuthmanliteMainBridge
    {
        protected ICallsToJavascript callsToJs;
        private IAuthmanLiteController parent;
        private ICryptography cryptography;
        /// <summary>
        /// All four crypto methods pass this same GUID to ICryptography, so a value encrypted here
        /// is decrypted with the same GUID in play.
        /// </summary>
        private static Guid guid = new Guid("{A40567CE-15E0-4000-85B7-89E22158F19C}");

        public AuthmanliteMainBridge(IAuthmanLiteController parent, ICallsToJavascript callsToJavascript, ICryptography cryptography)
        {
            callsToJs = callsToJavascript;
            this.parent = parent;
            this.cryptography = cryptography;
            // Each construction copies this config value into the static ProxyAuthManager, so the
            // most recently built bridge sets it for every user of that property.
            ProxyAuthManager.AuthDialogDescription = Config.AuthDialogDescription;

        }

        /// <summary>
        /// async void: the script caller cannot await it, so failures are logged here rather than
        /// thrown.
        /// </summary>
        public async void fetchWithCallback(string callBackId, string inputJSON)
        {
            FetchParams? fetchParamsObj;
            try
            {
                // On malformed JSON the method returns without calling back, so the script never
                // receives fetchComplete for this callBackId.
                fetchParamsObj = JsonConvert.DeserializeObject<FetchParams>(inputJSON);
            }
            catch (Exception ex)
            {
                Tracer.AML.Error($"Exception while deserializing input json: {inputJSON} into dictionary: {ex}");
                return;
            }
            try
            {
                // The result dictionary is serialized back to JSON and passed to the script's
                // fetchComplete with the same callBackId, which lets the script match the reply to
                // its request. A fetch exception is only logged, and again no callback is sent.
                var resultDict = await HTTPFetch.Fetch(fetchParamsObj!);
                InvokeScriptOnAML("fetchComplete", callBackId, JsonConvert.SerializeObject(resultDict));
            }
            catch (Exception ex)
            {
                Tracer.AML.Error($"Exception while fetching: {ex}");
            }
        }

        /// <summary>
        /// Task.Run returns control to the script at once. The parent's work runs on the thread
        /// pool, and an exception thrown there is not seen by the script caller.
        /// </summary>
        public void dispatchEventToNative(string event_ToNative)
        {
            //fire and forget pattern, don;t block the UI thread
            Task.Run(() => parent.dispatchEventToNative(event_ToNative));
        }

        public void DeleteWebViewCookies()
        {
            parent.DeleteCookies();
        }

        public void openLoginUrl(string param)
        {
            // The parse result is discarded. Malformed JSON throws here, before the raw string
            // reaches ShowLoginWindow.
            JsonConvert.DeserializeObject<LoginWindowParams>(param);
            parent.ShowLoginWindow(param);
        }

        /// <summary>
        /// SetResponse reads id, URLResponse and the optional error fields, and
        /// SetResponseWithToken also reads a token field. If parsing fails part way through, id can
        /// stay empty and the parent receives a partly filled response.
        /// </summary>
        public void SetResponse(string amlResponseReceived)
        {
            string id = string.Empty;
            AMLResponse response = ParseResponseFromAML(amlResponseReceived, ref id, false);
            parent.SetResponse(id, response);
        }

        public void SetResponseWithToken(string amlResponseReceived)
        {
            string id = string.Empty;
            AMLResponse response = ParseResponseFromAML(amlResponseReceived, ref id, true);
            parent.SetResponse(id, response);
        }

        public void SetLoggedOffComplete(string id, string webLogoffUrl)
        {
            parent.SetLoggedOffComplete(id, webLogoffUrl);
        }

        /// <summary>
        /// This is used by AML to write using the common Trace interface vialib logging framework.
        /// </summary>
        /// <param name="traceParams"></param>
        public void WriteAMLTrace(string traceParams)
        {
            try
            {
                AuthmanliteTraceParams? amlTraceParams = JsonConvert.DeserializeObject<AuthmanliteTraceParams>(traceParams);
                // A non-null AotCategory selects the user-activity log path, which adds the
                // supportability prefix and then returns. Otherwise Level picks a plain trace
                // kind, and the message is traced without the prefix.
                if (amlTraceParams!.AotCategory != null)
                {
                    CdfTrace.Category aotCategory = CdfTrace.Category.Action;
                    Enum.TryParse(amlTraceParams.AotCategory, out aotCategory);
                    // Only Error, Warning and Fatal have their own log calls; every other category
                    // value logs as info.
                    switch (aotCategory)
                    {
                        case CdfTrace.Category.Error:
                            Tracer.AMLJS.AOLogUserActivityError(Config.SupportabilityPrefix + amlTraceParams.Trace);
                            break;
                        case CdfTrace.Category.Warning:
                            Tracer.AMLJS.AOLogUserActivityWarning(Config.SupportabilityPrefix + amlTraceParams.Trace);
                            break;
                        case CdfTrace.Category.Fatal:
                            Tracer.AMLJS.AOLogUserActivityFatal(Config.SupportabilityPrefix + amlTraceParams.Trace);
                            break;
                        case CdfTrace.Category.Action:
                        default:
                            Tracer.AMLJS.AOLogUserActivityInfo(Config.SupportabilityPrefix + amlTraceParams.Trace);
                            break;
                    }
                    return;
                }
                TraceKind kind = TraceKind.Info;
                // A Level string that names a TraceKind member selects that kind for the trace.
                Enum.TryParse(amlTraceParams.Level, out kind);
                Tracer.AMLJS.Trace(kind, amlTraceParams.Trace);
            }
            catch (Exception exception)
            {
                // Any failure, such as malformed JSON, is traced here rather than thrown back to
                // the script.
                Tracer.AMLJS.Trace("Error writing AML trace: " + exception.Message);
            }
        }

        /// <summary>
        /// The entropy is derived from the store config URL plus the GUID, so Decrypt must be given
        /// the same storeConfigUrl that Encrypt used for that token.
        /// </summary>
        public string Encrypt(string storeConfigUrl, string token)
        {
            return cryptography.Encrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        /// <summary>
        /// The V2 pair takes no store URL; only the GUID and the single parameter reach
        /// ICryptography.
        /// </summary>
        public string EncryptV2(string param)
        {
            return cryptography.EncryptV2(guid.ToString(), param);
        }

        public string Decrypt(string storeConfigUrl, string token)
        {
            return cryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        public string DecryptV2(string param)
        {
            return cryptography.DecryptV2(guid.ToString(), param);
        }

        public void SetLoggedOnState(string id, string response)
        {
            parent.SetLoggedOnState(id, response);
        }

        public void AuthmanLiteReady(string authmanLiteReadyParamsJson)
        {
            // The parsed arguments carry an optional AMLError, and the parent receives them
            // exactly as deserialized, with no checks here.
            AuthmanLiteReadyEventArgs? authmanLiteReadyParams = JsonConvert.DeserializeObject<AuthmanLiteReadyEventArgs>(authmanLiteReadyParamsJson);
            parent.AuthmanLiteReady(authmanLiteReadyParams!);
        }

        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            parent.RefreshTokenFlowTriggered(referenceUri, id);
        }

        /// <summary>
        /// These Complete methods are the script's replies to the commands sent further down. Each
        /// passes the request id and the raw response string through, so the parent can match the
        /// reply to its request.
        /// </summary>
        public void getCachedPrimaryTokenEntryComplete(string id, string response)
        {
            parent.getCachedPrimaryTokenEntryComplete(id, response);
        }

        public void getCachedOIDCTokensEntryComplete(string id, string response)
        {
            parent.getCachedOIDCTokensEntryComplete(id, response);
        }

        public void getSessionCookieComplete(string id, string response)
        {
            parent.getSessionCookieComplete(id, response);
        }

        public void getTranslatedUrlComplete(string id, string response)
        {
            parent.getTranslatedUrlComplete(id, response);
        }

        /// <summary>
        /// Unlike the other replies, this one carries only the response string and no separate id.
        /// </summary>
        public void getSecondaryTokenForUrlComplete(string response)
        {
            parent.getSecondaryTokenForUrlComplete(response);
        }

        public void isIWAEnabled(string callBackId, string storeUrl)
        {
            var isIwaEnabled = false;
            try
            {
                isIwaEnabled = AuthConfig.CheckIsIWAEnabledForStore(storeUrl);
            }
            catch (Exception exception)
            {
                Tracer.AMLJS.Trace("Error in isIWAEnabled: " + exception.Message);
            }
            // The script always receives isIWAEnabledComplete for this callBackId; if the config
            // check throws, the reply carries false.
            var isIwaEnabledBool = new isIwaEnabledBool(isIwaEnabled);
            InvokeScriptOnAML("isIWAEnabledComplete", callBackId, JsonConvert.SerializeObject(isIwaEnabledBool));
        }


        #region WINDOWS_ONLY methods

        /// <summary>
        /// Send request to receive the response in SendReceiveURLComplete. Appication dictates the Url in the request
        /// </summary>
        /// <param name="requestParams"></param>
        /// <param name="body"></param>
        /// <param name="headers"></param>
        /// <param name="id"></param>
        public void SendReceive(string requestParams, string body, string headers, string id)
        {
            // Each method below maps a native request onto a named script command. The arguments
            // reach the script in the order they are listed in the call.
            SendtoAuthmanLite("authStart", requestParams, body, headers, id);
        }

        public void GetSecondaryToken(string serializedPayload)
        {
            SendtoAuthmanLite("getSecondaryTokenForUrl", serializedPayload);
        }

        public void SendReceiveWithToken(string requestParams, string body, string headers, string id)
        {
            SendtoAuthmanLite("SendReceiveWithToken", requestParams, body, headers, id);
        }

        public void IsLoggedOnToAuthService(string tokenServiceUrl, string id)
        {
            // Here id comes before tokenServiceUrl, which is the reverse of this method's
            // parameter order.
            SendtoAuthmanLite("isLoggedOnToAMLService", id, tokenServiceUrl);
        }

        public void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType)
        {
            SendtoAuthmanLite("ctxs_exit_webview", stateContext, referenceUri, webViewType);
        }

        public void ClearStorage(string id)
        {
            // ClearStorage resets the fetch HTTP client with an empty string, while LogOff passes
            // the store's referenceUri. In both cases the reset runs immediately, even when the
            // script command that follows is held until AuthmanLite is ready.
            HTTPFetch.ClearFetchHttpClient("");
            SendtoAuthmanLite("clearStorage", id);
        }

        public void LogOff(string id, string referenceUri)
        {
            HTTPFetch.ClearFetchHttpClient(referenceUri);
            SendtoAuthmanLite("handleLogOffForStore", id, referenceUri);
        }

        public void SetStoreConfiguration(string accountInfo)
        {
            SendtoAuthmanLite("setStoreConfiguration", accountInfo);
        }

        public void NetworkAvailabilityChanged()
        {
            SendtoAuthmanLite("networkAvailabilityChanged");
        }

        public void GetCachedPrimaryTokenEntry(string id, string tokenInputParams)
        {
            SendtoAuthmanLite("getCachedPrimaryTokenEntry", id, tokenInputParams);
        }

        public void getCachedOIDCTokensEntry(string id, string tokenInputParams)
        {
            SendtoAuthmanLite("getCachedOIDCTokensEntry", id, tokenInputParams);
        }

        public void storePrimaryTokenEntry(string id, string token)
        {
            SendtoAuthmanLite("storePrimaryTokenEntry", id, token);
        }

        public void storeOIDCTokensEntry(string id, string token)
        {
            SendtoAuthmanLite("storeOIDCTokensEntry", id, token);
        }

        public void getSessionCookie(string id, string url)
        {
            SendtoAuthmanLite("getSessionCookie", id, url);
        }

        public void getTranslatedUrl(string id, string url)
        {
            SendtoAuthmanLite("getTranslatedUrl", id, url);
        }
        #endregion WINDOWS_ONLY methods


        #region private function
        /// <summary>
        /// The required fields, id and URLResponse (plus token when includeToken is set), are read
        /// with the null-forgiving operator. If one is missing, ToString on the null token throws
        /// and control lands in the catch, with any fields read before that point left set.
        /// Example: {"id":"7","URLResponse":"ok"} yields id "7" and Response "ok"; errorCode and
        /// errorMessage are read only when present.
        /// </summary>
        private static AMLResponse ParseResponseFromAML(string amlResponseReceived, ref string id, bool includeToken)
        {
            AMLResponse amlResponse = new AMLResponse();

            try
            {
                JObject resultJson = JObject.Parse(amlResponseReceived);
                id = resultJson["id"]!.ToString();
                amlResponse.Response = resultJson["URLResponse"]!.ToString();
                if (includeToken)
                {
                    amlResponse.Token = resultJson["token"]!.ToString();
                }
                if (resultJson["errorCode"] != null)
                {
                    amlResponse.ErrorCode = resultJson["errorCode"]!.ToString();
                }
                if (resultJson["errorMessage"] != null)
                {
                    amlResponse.ErrorMsg = resultJson["errorMessage"]!.ToString();
                }
            }
            catch (Exception exception)
            {
                Tracer.AML.Trace("Exception occurred while parsing the JSON from AML: " + exception.ToString() + " ");
            }

            return amlResponse;
        }

        /// <summary>
        /// Send message to AuthmanLite using the command and multiple args
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        private void SendtoAuthmanLite(string name, params string[] args)
        {
            // When AuthmanLite is ready, the command goes out now. Otherwise it waits on
            // AuthmanLiteReadyEvent. Commands held before the ready event are sent in the order
            // their handlers were subscribed.
            if (parent.IsAuthmanLiteReady)
            {
                InvokeScriptOnAML(name, args);
            }
            else
            {
                // Each deferred call adds its own handler, which removes itself when it runs, so
                // the call is sent on the first ready event only.
                EventHandler handler = null;
                handler = (sender1, e1) =>
                {
                    parent.AuthmanLiteReadyEvent -= handler;
                    InvokeScriptOnAML(name, args);
                };
                parent.AuthmanLiteReadyEvent += handler;

            }
        }
        /// <summary>
        /// single point of web script invocation
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        private void InvokeScriptOnAML(string name, params string[] args)
        {
            try
            {
                // Exceptions thrown synchronously by invokeScriptAsync are logged under the Web
                // tracer and not rethrown, so callers of this method never see a failed send.
                callsToJs.invokeScriptAsync(name, args);
            }
            catch (Exception exception)
            {
                Tracer.Web.Error(exception, "Error calling web script Script Name: {name}");
            }
        }

        #endregion private function
    }

    /// <summary>
    /// These public fields take their values from the JSON that openLoginUrl parses. Newtonsoft
    /// matches field names to JSON keys case-insensitively by default.
    /// </summary>
    public class LoginWindowParams
    {
        public bool isGatewayStore;
        public string? startUrl;
        public string? referenceUri;
        public string? webViewType;
        public string? cookies; // This is JSON parsed in the C# code, keep this type as string
        public string? transactionId;
        public string? exitMode;
        public string? exitRedirectUri;
    }

    /// <summary>
    /// Level names a TraceKind member and AotCategory names a CdfTrace.Category member;
    /// WriteAMLTrace parses both by name, and Trace holds the message text.
    /// </summary>
    public class AuthmanliteTraceParams
    {
        public string? Level { get; set; }

        public string? AotCategory { get; set; }
        public string? Trace { get; set; }
    }

    public class AuthmanLiteReadyEventArgs : EventArgs
    {
        //empty constructor for deserialization
        public AuthmanLiteReadyEventArgs()
        {
        }
        public AuthmanLiteReadyEventArgs(AMLError? error = null)
        {
            Error = error;
        }
        /// <summary>
        /// Builds the AMLError from its parts, for callers that hold only a code and a message.
        /// </summary>
        public AuthmanLiteReadyEventArgs(int errorCode, string errorMessage)
        {

            Error = new AMLError
            {
                ErrorCode = errorCode,
                ErrorMessage = errorMessage
            };
        }
        public AMLError? Error { get; set; }
    }

    public class AMLError
    {
        public int ErrorCode { get; set; }
        public string? ErrorMessage { get; set; }
    }

    //Events definition
    public class EventBusAML
    {
        /// <summary>
        /// These are the type strings the script sends in an event's type field, and each one is a
        /// key in eventMap.
        /// </summary>
        public static class EventTypeConstants
        {
            public const string PRIMARY_TOKEN_REFRESH = "aml/tokens/primary/updated";
            public const string OIDC_TOKEN_REFRESH= "aml/tokens/oidc/updated";
        }
        public delegate void EventCallBack(IAsyncResult result);

        private ICallsToJavascript? callsToJs;
        public delegate void NativeEvent(JObject eventJson);

        /// <summary>
        /// eventMap stores whatever value these delegates hold when an EventBusAML is constructed.
        /// A handler assigned afterwards is not in the map of an instance built earlier.
        /// </summary>
        public static NativeEvent? primaryTokenRefreshEvent = null;
        public static NativeEvent? oidcTokenRefreshEvent = null;

        public Dictionary<string, NativeEvent?> eventMap = new ();

        public EventBusAML()
        {
            PopulateEventMap();
        }
        //Dispatches event to native classes
        public void DispatchEventToNative(string eventJsonString)
        {
            try
            {
                JObject eventObject = DeserializeEventJSON(eventJsonString);
                // If the event type is not in eventMap, the dictionary indexer throws
                // KeyNotFoundException, and the catch only traces it. A mapped type whose delegate
                // is null is dropped without a trace. Example: {"type":"aml/tokens/oidc/updated"}
                // runs oidcTokenRefreshEvent on the thread pool, passing it the whole parsed
                // object.
                string eventType = eventObject["type"]!.ToString();

                //invoke callback asynchronously
                NativeEvent? nativeEvent = eventMap[eventType];
                if (nativeEvent != null)
                {
                    Task.Run(() => nativeEvent(eventObject));
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Exception while Dispatching event to Native using DispatchEventToNative : " + ex.ToString());
            }
        }

        //deserializes the event sent from AM Lite
        private JObject DeserializeEventJSON(string eventJsonString)
        {
            JObject eventObject = JObject.Parse(eventJsonString);
            return eventObject;
        }

        private void PopulateEventMap()
        {
            eventMap.Add(EventTypeConstants.PRIMARY_TOKEN_REFRESH, primaryTokenRefreshEvent);
            eventMap.Add(EventTypeConstants.OIDC_TOKEN_REFRESH, oidcTokenRefreshEvent);
        }
    }

    public class RefreshFlowTriggeredEventArgs : EventArgs
    {
        public string ReferenceUri { get; set; }
        public string Id { get; set; }
        public RefreshFlowTriggeredEventArgs(string referenceUri, string id)
        {
            ReferenceUri = referenceUri;
            Id = id;
        }
    }

    /// <summary>
    /// JsonProperty fixes the JSON key names, so renaming these C# properties does not change the
    /// payload.
    /// </summary>
    public class SecondaryTokenFetchPayload
    {
        [JsonProperty("rawParams")]
        public string RawParams { get; set; }
        [JsonProperty("body")]
        public string Body { get; set; }
        [JsonProperty("headers")]
        public string Headers { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class AnalyticsEventParams
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public int Value { get; set; }
        public Analytics.AnalyticsProperty[] Properties { get; set; }
    }
}
