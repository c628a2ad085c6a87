/*
 * Routes JSON messages from the workspace browser to handlers that answer with cookies, tokens,
 * store configuration, reachability and status, or that start local actions such as log
 * collection, updates, store deletion and log-off. ProcessMessage decodes each UTF-8 payload and
 * reads only its Id. It looks that Id up in a map built by the constructor and passes the whole
 * original JSON string to the handler, which deserializes it again into its own request shape.
 * Replies go out through the dispatcher delegates and the cookie transporter, which the host
 * assigns as properties, or through the GalretiaBrowserHelper send methods. State and the WSUI
 * handler must be set before messages arrive.
 */
using AuthmanLite;
using AccountConfigLib;
using GetAccountsEventArgs = AccountConfig.GetAccountsEventArgs;
using Dazzle.BaseClassLibrary.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Lanrora;
using Websockets = BrowserLauncherHelper;
using Shared;
using SSPUtility;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    using System.Diagnostics;
    using System.IO;
    using global::BrowserLauncher.WorkspaceBrowser;
    using BrowserLauncherHelper;
    using Dazzle;
    using BaseClassLibrary = Dazzle.BaseClassLibrary;
    using Dazzle.BrowserLauncher;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class BrowserMessageHandler : IBrowserMessageHandler
    {
        /// <summary>
        /// Assigned only through the write-only cebWSUIHandler property. It is used by the file
        /// URI, launch, log-off, delete-store and enumeration handlers, which have no null check of
        /// their own.
        /// </summary>
        private ICebWSUIHandler _cebWSUIHandler;

        /// <summary>
        /// Set through SetCookieTransporter. SetIDPCookies writes browser cookies into it, and
        /// GetIDPCookiesFromClient reads cookies back out through GetCookieTransporter.
        /// </summary>
        private BrowserLauncherHelper.IIDPCookieTransporter idpCookieTransporter;

        /// <summary>
        /// Message ids whose full JSON is kept out of the trace in ProcessMessage, because they
        /// carry tokens or cookies. Only the presence of a key is checked; the bool values are
        /// never read.
        /// </summary>
        private Dictionary<MessageFromBrowser, bool> SecureMessageIds = null;

        public bool Initialized { get; set; }

        /// <summary>
        /// Supplies the provider list and the current provider that the store-based handlers
        /// search. Every handler that matches a store URL against State.Providers compares
        /// ConfigURL case-insensitively.
        /// </summary>
        public IGlobalState State { get; set; }

        /// <summary>
        /// The dispatcher properties are delegates invoked directly. One left unset throws
        /// NullReferenceException when its message arrives, and that exception is caught and logged
        /// by ProcessMessage or by the handler's own catch.
        /// </summary>
        public SecondaryDSAuthTokenDispatcher SecondaryDSAuthTokenDispatcher { get; set; }

        public CookieDispatcher CookieDispatcher { get; set; }

        public HandshakeHandler HandshakeHandler { get; set; }

        public SendTokenDispatcher SendTokenDispatcher { get; set; }

        public StoreConfigDispatcher StoreConfigDispatcher { get; set; }

        public ReInitializeUIHandler ReInitializeUI { get; set; }

        public SendCebWSUICallbackDispatcher SendCebWSUICallbackDispatcher { get; set; }

        public ICebWSUIHandler cebWSUIHandler
        {
            set { this._cebWSUIHandler = value; }
        }
        /// <summary>
        /// Static, yet each constructor rebuilds it from instance method groups. The map therefore
        /// dispatches to the most recently constructed BrowserMessageHandler.
        /// </summary>
        private static Dictionary<MessageFromBrowser, System.Action<string>> messageHandler;

        private void BuildMessageHandlerMap()
        {
            // Several ids share a handler: the two handshake messages, the two cached-token reads
            // and the two token stores. Those handlers read the Id again to tell the cases apart.
            // The GalretiaBrowserHelper entries are static methods that receive the raw JSON.
            messageHandler = new Dictionary<MessageFromBrowser, Action<string>>
            {
                { MessageFromBrowser.GetNGSCookieFromClient , ProcessCookieRequest},
                { MessageFromBrowser.GetSecondaryDSAuthToken, ProcessSecondaryDSAuthTokenRequest},
                { MessageFromBrowser.SendIDPCookiesToClient, SetIDPCookies},
                { MessageFromBrowser.BrowserHelloResponse, InvokeHandshakeHandler},
                { MessageFromBrowser.SendPreInitDataToClient, InvokeHandshakeHandler},
                { MessageFromBrowser.StartAppProtectionService, StartAppPService},
                { MessageFromBrowser.GetCachedPrimaryTokenFromClient, SendCachedTokenToCEB},
                { MessageFromBrowser.GetCachedOIDCTokenFromClient, SendCachedTokenToCEB},
                { MessageFromBrowser.SetStorePrimaryTokenToClient, StoreCachedTokenToAML},
                { MessageFromBrowser.SetStoreOIDCTokenToClient, StoreCachedTokenToAML},
                { MessageFromBrowser.GetNetworkReachability, SendReachabilityInfo},
                { MessageFromBrowser.GetStoreConfigDataFromClient, GetStoreConfigData},
                { MessageFromBrowser.SetStoreInfo, StartAddStoreFlow},
                { MessageFromBrowser.GetAccounts,InvokeGetAccountsHandler },
                { MessageFromBrowser.ValidateConfigSettings, GalretiaBrowserHelper.SendValidateConfigSettingsResponse },
                { MessageFromBrowser.ValidatePublicCertChain, GalretiaBrowserHelper.SendValidatePublicCertChainResponse },
                { MessageFromBrowser.GetFileUriRequestMessage , HandleGetFileUriRequest},
                { MessageFromBrowser.LaunchResourceRequestMessage , HandleLaunchResourceRequest},
                { MessageFromBrowser.SaveFile, GalretiaBrowserHelper.HandleSaveFileRequest },
                { MessageFromBrowser.ResourceEnumerationRequestMessage, HandleResourceEnumerationRequestMessage},
                { MessageFromBrowser.LogOffFromBrowser, HandleLogOff},
                { MessageFromBrowser.DeleteStore, HandleDeleteStore},
                { MessageFromBrowser.LogCollection, HandleLogCollection},
                { MessageFromBrowser.AutoUpdate, HandleAutoUpdate},
                { MessageFromBrowser.ValidateCertChainAndPayload, GalretiaBrowserHelper.SendValidateCertChainAndPayloadResponse }
            };
        }

        public BrowserMessageHandler()
        {
            // Filled before BuildMessageHandlerMap so that the secure-id check in ProcessMessage
            // is ready as soon as the map exists.
            SecureMessageIds = new Dictionary<MessageFromBrowser, bool>();
            SecureMessageIds.Add(MessageFromBrowser.SetStoreOIDCTokenToClient, true);
            SecureMessageIds.Add(MessageFromBrowser.SetStorePrimaryTokenToClient, true);
            SecureMessageIds.Add(MessageFromBrowser.SendIDPCookiesToClient, true);
            BuildMessageHandlerMap();
        }

        public void SetCookieTransporter(IIDPCookieTransporter cookieTransporter)
        {
            idpCookieTransporter = cookieTransporter;
        }

        public IIDPCookieTransporter GetCookieTransporter()
        {
            return idpCookieTransporter;
        }

        /// <summary>
        /// Takes no action when no provider's ConfigURL matches the store URL, and no reply is sent
        /// in that case. When several providers match, each one is processed and may dispatch its
        /// own cookie under the same requestId.
        /// </summary>
        public void ProcessCookieRequest(string getCookieMessage)
        {
            var message = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetNGSCookieRequestPayload>>(getCookieMessage);
            Tracer.CEB.Trace("Processing NGS Cookie request with store URL {0}", message.payload.StoreUrl);
            string cookieToSend = null;
            foreach (var provider in State.Providers.Where(x => String.Equals(x.ConfigURL, message.payload.StoreUrl, StringComparison.OrdinalIgnoreCase)))
            {
                Tracer.CEB.Trace("Found matching provider");
                string authDomain = null;
                string customerID = null;
                customerID = provider.GetProperty(Config.propertyCustomerId);
                authDomain = provider.GetProperty(Config.propertyAuthDomain);

                // IsCloudAccount returns a nullable bool, so a null result takes the on-premises
                // branch below.
                if (provider.IsCloudAccount() == true)
                {
                    // A cloud cookie is fetched only when both the auth domain and the customer id
                    // are present. If either is missing, cookieToSend stays null and the empty
                    // check below sends nothing.
                    if (!(string.IsNullOrEmpty(authDomain)) && !(string.IsNullOrEmpty(customerID)))
                    {
                        cookieToSend = GalretiaBrowserHelper.GetNgsCookieFromEndPoints(provider, true,authDomain, customerID, false);
                    }
                    else
                    {
                        Tracer.CEB.Trace("AuthDomain = {0} or CustomerId = {1} is empty", authDomain, customerID);
                    }
                    if (!(String.IsNullOrEmpty(cookieToSend)))
                    {
                        Tracer.CEB.Trace("Dispatching Cookie to browser");
                        CookieDispatcher(cookieToSend, message.requestId);
                    }
                    else
                    {
                        Tracer.CEB.Trace("Failed to get cookie. cookie value is null or empty");
                    }
                }
                else
                {
                    // The on-premises path dispatches without checking the cookie. A null or empty
                    // cookie from GetNGSCookieForOnPremStore is still sent to the browser.
                    cookieToSend = GalretiaBrowserHelper.GetNGSCookieForOnPremStore(ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(provider.ServiceRecordId), provider);
                    Tracer.CEB.Trace("Dispatching Cookie to browser");
                    CookieDispatcher(cookieToSend, message.requestId);
                }
            }
        }

        /// <summary>
        /// Always answers the browser unless an exception is thrown. The token starts as an empty
        /// string and is replaced only when a matching provider is not a cloud account (false or
        /// null) and has a non-empty secure browser policy URL. In every other case, including no
        /// matching provider, the browser receives the empty token with its requestId.
        /// </summary>
        public void  ProcessSecondaryDSAuthTokenRequest (string authTokenRequest)
        {
          try {
            var message = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetSecondaryDSAuthTokenPayload>>(authTokenRequest);
            Tracer.CEB.Trace("Processing SecondaryDSAuthToken request with store URL {0}", message.payload.StoreURL);
            string authToken = string.Empty;
            var provider = State.Providers.FirstOrDefault(x => string.Equals(x.ConfigURL, message.payload.StoreURL, StringComparison.OrdinalIgnoreCase));
            if (provider != null)
              {
                Tracer.CEB.Trace("Found matching provider");
                if (provider.IsCloudAccount()==false || provider.IsCloudAccount() == null)
                   {
                   if(!String.IsNullOrEmpty(provider.GetSecureBrowserPolicyUrl().ToString()))
                     {
                        // GetDSAuthSecondaryToken writes its result through the ref argument, so
                        // authToken holds the fetched token only if that call sets it.
                        provider.GetDSAuthSecondaryToken(provider.GetSecureBrowserPolicyUrl(), ref authToken, true);
                     }
                    }
                }
              SecondaryDSAuthTokenDispatcher(authToken,message.requestId);
			} catch(Exception exp)
			{
				Tracer.CEB.Trace("Exception occurred in ProcessSecondaryDSAuthTokenRequest",exp);
			}
        }

        /// <summary>
        /// Builds one dictionary per provider and sends them all in a single
        /// SetStoreConfigDataToBrowser response whose correlationId is the browser's requestId. An
        /// empty StoreURL in the request means every provider in State is reported.
        /// </summary>
        public void GetStoreConfigData(string storeConfigRequest)
        {
            var getStoreConfigMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetStoreConfigDataMessagePayload>>(storeConfigRequest);
            Tracer.CEB.Trace("Calling GetStoreConfigData and passing storeUrl info");
            Dictionary<string, StoreConfigurationModel> storeConfigs = GalretiaBrowserHelper.GetStoreConfigData();
            List<IProvider> provider_list = new List<IProvider>(State.Providers);

            // in this case, we only want the global config for the selected store
            if (!string.IsNullOrEmpty(getStoreConfigMessage.payload.StoreURL))
            {
                // When a store URL is given, the list is reduced to the first provider whose
                // ConfigURL matches it. First throws when there is no match, and that exception
                // reaches ProcessMessage before any response is built.
                provider_list.Clear();
                var selected_list = State.Providers.Where(x => string.Equals(x.ConfigURL, getStoreConfigMessage.payload.StoreURL, StringComparison.OrdinalIgnoreCase));
                provider_list.Add(selected_list.First());
            }

            // ActiveStore stays null when there is no current provider.
            String activeStoreURL = null;
            if (State.CurrentProvider != null)
            {
                activeStoreURL = State.CurrentProvider.ConfigURL;
            }
            var clientResponseMessage = new ClientResponseMessage<SetStoreConfigDataPayload>(MessageToBrowser.SetStoreConfigDataToBrowser);
            var setConfigDataPayload = new SetStoreConfigDataPayload();

            setConfigDataPayload.ActiveStore = activeStoreURL;
            var storeList = new List<Dictionary<string, StoreConfigData>>();
            foreach (var provider in provider_list)
            {
                var storeConfigDataList = new Dictionary<string, StoreConfigData>();
                try
                {
                    // Indexing the dictionary throws KeyNotFoundException for an unknown
                    // ConfigURL. The catch below then logs it, so the else branch runs only for a
                    // key that is present with a null value.
                    if (storeConfigs[provider.ConfigURL] != null)
                    {
                        var storeConfigInfo = storeConfigs[provider.ConfigURL];
                        var endpointsInfo = new EndpointsInfo();
                        endpointsInfo.TokenService = provider.GetTokenServiceUrl();
                        // Keeps only the host name of the trampoline endpoint and drops its
                        // scheme, port and path. A malformed URL throws UriFormatException, which
                        // is caught for this provider only.
                        endpointsInfo.TrampolineService = new System.Uri(provider.GetTrampolineEndpointUrl()).Host;
                        endpointsInfo.TokenValidationService = provider.GetTokenValidationUrl(false);
                        endpointsInfo.StoreUrl = provider.GetStoreURL().ToString();
                        endpointsInfo.CookiesUrl = provider.GetCookiesUrl();
                        // An absent analytics store URL becomes an empty string, so the serialized
                        // field is never null.
                        endpointsInfo.CasTicket = (provider.GetAnalyticsStoreURL() != null) ? provider.GetAnalyticsStoreURL().ToString() : "";
                        var parsedAccountXml = new ParsedAccountsXML();
                        parsedAccountXml.DiscoveryURL = provider.ConfigURL;
                        parsedAccountXml.OidcConfiguration = storeConfigInfo.oidcConfiguration;
                        parsedAccountXml.AuthDomain = storeConfigInfo.authDomain;
                        parsedAccountXml.AcrValues = storeConfigInfo.acrValues;
                        parsedAccountXml.PromptLoginEnabled = storeConfigInfo.promptLoginEnabled;
                        parsedAccountXml.LongLivedTokenSupport = Config.LongLivedTokenSupport;
                        var storeConfigData = new StoreConfigData();
                        storeConfigData.EndpointsInfo = endpointsInfo;
                        storeConfigData.ParsedAccountXml = parsedAccountXml;
                        storeConfigDataList.Add(provider.ConfigURL, storeConfigData);
                    }
                    else
                    {
                        Tracer.CEB.Error("Unable to find store config info for url {0}", provider.ConfigURL);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.CEB.Trace("Exception occured while getting storeconfig for " + provider.FriendlyName + " to list of storeconfigData", ex);

                }
                // Added even when empty, so Stores always has one entry per provider. A provider
                // whose config could not be read appears as an empty dictionary rather than being
                // left out.
                storeList.Add(storeConfigDataList);
            };
            setConfigDataPayload.Stores = storeList;

            clientResponseMessage.payload = setConfigDataPayload;
            // The error info uses code 0 with Info severity, so this response is reported as a
            // success even when some providers produced empty entries.
            clientResponseMessage.errorInfo = new ResponseErrorInfo(0, "", 0, Severity.Info);
            clientResponseMessage.correlationId = getStoreConfigMessage.requestId;
            string message = JsonConvert.SerializeObject(clientResponseMessage);
            StoreConfigDispatcher(message);
        }

        /// <summary>
        /// Converts each browser cookie into the library Cookie type and hands them all to the
        /// cookie transporter under the single key message.payload.Domain. Nothing is passed on
        /// when the payload has no cookies. The transporter must already be set through
        /// SetCookieTransporter.
        /// </summary>
        public void SetIDPCookies(string cookieRequest)
        {
            var message = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<SendIDPCookiesPayload>>(cookieRequest);
            Dictionary<String, List<BaseClassLibrary.Net.Cookie>> cookies = new Dictionary<string, List<BaseClassLibrary.Net.Cookie>>();
            List<BaseClassLibrary.Net.Cookie> cookiesForSSO = new List<BaseClassLibrary.Net.Cookie>();

            message.payload.Cookies.ForEach(workspaceBrowserCookie =>
            {
                BaseClassLibrary.Net.Cookie sso_cookie = new BaseClassLibrary.Net.Cookie();
                sso_cookie.Domain = workspaceBrowserCookie.Domain;
                sso_cookie.IsSession = workspaceBrowserCookie.IsSession;
                // Session cookies leave Expires at its default value, because they carry no
                // expiration date.
                if (!(workspaceBrowserCookie.IsSession))
                {
                    // ExpirationDate is in Unix seconds. A value outside the range DateTimeOffset
                    // supports throws ArgumentOutOfRangeException, which drops the whole message.
                    DateTimeOffset cookie_expiry = DateTimeOffset.FromUnixTimeSeconds(workspaceBrowserCookie.ExpirationDate);
                    sso_cookie.Expires = cookie_expiry.UtcDateTime;
                }
                sso_cookie.IsHttpOnly = workspaceBrowserCookie.HttpOnly;
                sso_cookie.Name = workspaceBrowserCookie.Name;
                sso_cookie.Path = workspaceBrowserCookie.Path;
                // The SameSite string from the browser is parsed by CookieSameSite.FromString.
                // GetIDPCookiesFromClient turns it back into text with ToString.
                sso_cookie.SameSite = BaseClassLibrary.Net.CookieSameSite.FromString(workspaceBrowserCookie.SameSite);
                sso_cookie.IsSecure = workspaceBrowserCookie.Secure;
                sso_cookie.Value = workspaceBrowserCookie.Value;
                cookiesForSSO.Add(sso_cookie);
            });
            if (cookiesForSSO.Count > 0)
            {
                var provider = State.CurrentProvider;
                cookies.Add(message.payload.Domain, cookiesForSSO);
                idpCookieTransporter.SetWebViewCookies(cookies);
            }
        }

        /// <summary>
        /// Gets the cookies for given domains from the paired client
        /// </summary>
        /// <param name="idpDomains">
        /// A list of domains for which the cookies are requested
        /// </param>
        /// <returns>
        /// List of cookies of the requested domains
        /// </returns>
        public SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<String> idpDomains)
        {
            // Each domain is turned into an https URL before the transporter lookup. The returned
            // cookies are converted into serializable form and grouped by the key the transporter
            // returned.
            var provider = State.CurrentProvider;
            List<String> idpDomainsUrlList = idpDomains.Select(x => "https://" + x).ToList();
            var cookies = GetCookieTransporter().GetWebViewCookies(idpDomainsUrlList);
            Dictionary<String, List<SerializableCookie>> cookiesForSSO = new Dictionary<string, List<SerializableCookie>>();
            foreach (var domainCookiesPair in cookies)
            {
                List<SerializableCookie> cookieList = new List<SerializableCookie>();
                domainCookiesPair.Value.ForEach(cookie =>
                {
                    SerializableCookie serializableCookie = new SerializableCookie();
                    serializableCookie.Domain = cookie.Domain;
                    serializableCookie.IsSession = cookie.IsSession;
                    if (!(cookie.IsSession))
                    {
                        // Converts Expires to whole Unix seconds, the reverse of SetIDPCookies.
                        // For example, an expiry of 1970-01-02 00:00 UTC gives 86400; the cast to
                        // long drops any fractional second. Session cookies keep the default
                        // ExpirationDate.
                        serializableCookie.ExpirationDate = (long)(cookie.Expires.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                    }
                    serializableCookie.HttpOnly = cookie.IsHttpOnly;
                    serializableCookie.Name = cookie.Name;
                    serializableCookie.Path = cookie.Path;
                    serializableCookie.SameSite = cookie.SameSite.ToString();
                    serializableCookie.Secure = cookie.IsSecure;
                    // The URL is built from the scheme, the domain and the path. A secure cookie
                    // gets https and any other gets http. One leading dot is stripped from the
                    // domain, so a secure cookie for the domain .example with path / yields https,
                    // then example, then /.
                    serializableCookie.Url = (String.Format("{0}://{1}{2}", (cookie.IsSecure) ? "https" : "http", (cookie.Domain[0] == '.') ? cookie.Domain.Substring(1) : cookie.Domain, cookie.Path));
                    serializableCookie.Value = cookie.Value;
                    cookieList.Add(serializableCookie);
                });
                // Domains whose cookie list came back empty are left out of the result.
                if (cookieList.Count > 0)
                {
                    cookiesForSSO.Add(domainCookiesPair.Key, cookieList);
                }
            }
            return new SSOIdentityProvidersCookies(cookiesForSSO);
        }

        /// <summary>
        /// Reads the Id first to choose which payload type to deserialize. It then serializes
        /// authDomain and referenceUri as a small JSON object, asks AuthmanLiteController for the
        /// matching cached entry, and dispatches it with a single space as the third argument. Any
        /// exception is logged and no reply is sent.
        /// </summary>
        public void SendCachedTokenToCEB(string message)
        {
            try
            {
                BrowserMessage browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(message);
                string tokenEntry = null;
                Dictionary<string, string> tkdData = new Dictionary<string, string>();
                if (browserMessage.Id == MessageFromBrowser.GetCachedPrimaryTokenFromClient)
                {
                    var cachedTokenMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetCachedPrimaryTokenMessagePayload>>(message);
                    tkdData.Add("authDomain",cachedTokenMessage.payload.PrimaryTokenReqtData.Authdomain);
                    tkdData.Add("referenceUri",cachedTokenMessage.payload.PrimaryTokenReqtData.ReferenceUri);
                    string jsonToken = JsonConvert.SerializeObject(tkdData);
                    tokenEntry = AuthmanLiteController.GetInstance().getCachedPrimaryTokenEntry(jsonToken, null);
                    SendTokenDispatcher(MessageToBrowser.SetCachedPrimaryTokenToBrowser, tokenEntry, " ");
                }
                else if (browserMessage.Id == MessageFromBrowser.GetCachedOIDCTokenFromClient)
                {
                    var cachedTokenMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetCachedOIDCTokenMessagePayload>>(message);
                    tkdData.Add("authDomain", cachedTokenMessage.payload.OidcTokenReqData.Authdomain);
                    tkdData.Add("referenceUri", cachedTokenMessage.payload.OidcTokenReqData.ReferenceUri);
                    string osjcToken = JsonConvert.SerializeObject(tkdData);
                    tokenEntry = AuthmanLiteController.GetInstance().getCachedOIDCTokensEntry(osjcToken, null);
                    SendTokenDispatcher(MessageToBrowser.SetCachedOIDCTokenToBrowser, tokenEntry, " ");
                }
                else
                {
                    Tracer.CEB.Error("Unknown msg Id for token request");
                }
            }
            catch (Exception ex)
            {
                Tracer.CEB.Error("Error while getting Cached Primary token from aml" + ex.Message);
            }
        }

        /// <summary>
        /// Wraps the token entry from the browser with EncryptTokens set to true before it is
        /// stored. Only the primary token path calls ReInitializeUI afterwards, so storing an OIDC
        /// token leaves the UI unchanged. Other ids are ignored silently, and any exception is
        /// logged without a reply.
        /// </summary>
        public void StoreCachedTokenToAML(string setTokenMessage)
        {
            try
            {
                BrowserMessage browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(setTokenMessage);
                if (browserMessage.Id == MessageFromBrowser.SetStorePrimaryTokenToClient)
                {
                    var primaryTokenMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<SetStorePrimaryTokenPayload>>(setTokenMessage);
                    PrimaryAMLToken strToken = new PrimaryAMLToken
                    {
                        primaryTokensEntry = primaryTokenMessage.payload.PrimaryTokenEntry,
                        EncryptTokens = true
                    };
                    AuthmanLiteController.GetInstance().StorePrimaryTokenInAML(JsonConvert.SerializeObject(strToken), null);
                    //reinitialize the UI once the token is saved
                    ReInitializeUI();
                }
                else if (browserMessage.Id == MessageFromBrowser.SetStoreOIDCTokenToClient)
                {
                    var oidcTokenMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<SetStoreOIDCTokenMessagePayload>>(setTokenMessage);
                    OIDCAMLToken strOidctoken = new OIDCAMLToken
                    {
                        OidcTokensEntry = oidcTokenMessage.payload.OIDCTokensEntry,
                        EncryptTokens = true
                    };
                    AuthmanLiteController.GetInstance().StoreOIDCTokenInAML(JsonConvert.SerializeObject(strOidctoken), null);
                }
            }
            catch (Exception ex)
            {
                Tracer.CEB.Error("Error while storing token to aml from browser" + ex.Message);
            }
        }

        /// <summary>
        /// Both BrowserHelloResponse and SendPreInitDataToClient arrive here. The Id is passed
        /// along with the raw JSON so the handshake handler can tell the two steps apart.
        /// </summary>
        public void InvokeHandshakeHandler(string message)
        {
            var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(message);
            HandshakeHandler(browserMessage.Id, message);
        }

        /// <summary>
        /// Replies only through the callback in the event args. The AddStore event handler is
        /// expected to call SendSetStoreInfoCallbackResponse with the requestId, and source is set
        /// to "CEB" to identify the caller.
        /// </summary>
        public void StartAddStoreFlow(string message)
        {
            var setStoreInfoMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<SetStoreInfoPayload>>(message);
            var addStoreArgs = new AddStoreArgs
            {
                requestId = setStoreInfoMessage.requestId,
                storeType = setStoreInfoMessage.payload.StoreType,
                storeInfo = setStoreInfoMessage.payload.StoreInfo.ToString(),
                source = "CEB",
                callback = GalretiaBrowserHelper.SendSetStoreInfoCallbackResponse
            };

            EventManager.SendEvent("AddStore", this, addStoreArgs);
        }

        public void InvokeGetAccountsHandler(string message)
        {
            var getAccountMessage = JsonConvert.DeserializeObject<BrowserRequestMessage>(message);
            // When no GetAccountsHandler is registered, the null-conditional call does nothing and
            // the browser gets no accounts response.
            AccountConfigCommon.GetAccountsHandler?.Invoke(this, new GetAccountsEventArgs { Id = getAccountMessage.requestId, Callback = GalretiaBrowserHelper.SendGetAccountsResponse });
        }

        /// <summary>
        /// Forwards the requestId and icon id to the WSUI handler, which is responsible for
        /// replying. The catch logs every exception under the deserialize message, including one
        /// thrown by GetFileUri or by an unset handler.
        /// </summary>
        public void HandleGetFileUriRequest(string message)
        {
            Tracer.CEB.Trace("handleGetFileUriRequest start");
            try
            {
                var getFileUriRequestMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetFileUriRequestMessage>>(message);
                var requestId = getFileUriRequestMessage.requestId;
                var iconId = getFileUriRequestMessage.payload.IconId;
                _cebWSUIHandler.GetFileUri(requestId, iconId);
            }
            catch (Exception ex)
            {
                Tracer.CEB.Trace("handleGetFileUriRequest failed to deserialize getFileUriRequestMessage : " + ex.Message);
            }
        }

        /// <summary>
        /// StoreURL is read from the message envelope, not from the payload. The callback id and
        /// JSON parameters become null when the payload is absent, and the WSUI handler receives
        /// those nulls unchanged.
        /// </summary>
        public void HandleLaunchResourceRequest(string message)
        {
            Tracer.AML.Trace("HandleLaunchResourceRequest start");
            try
            {
                var launchResourceMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<LaunchResourceRequestMessage>>(message);
                string requestId = launchResourceMessage.requestId;
                var callbackId = launchResourceMessage?.payload?.CallbackId;
                var StoreURL = launchResourceMessage.StoreURL;
                string wsuiJsonParams = launchResourceMessage?.payload?.WsuiJsonParams;

                _cebWSUIHandler.LaunchResource(requestId, callbackId, wsuiJsonParams, StoreURL);

            }
            catch (Exception ex)
            {
                Tracer.CEB.Trace("HandleLaunchResourceRequest failed to deserialize launcResourceRequestMessage : " + ex.Message);
            }
        }

        /// <summary>
        /// Always sends a GenericResponse. retVal is the WSUI log-off result, or false after any
        /// exception. requestId stays empty if deserialization failed, so the browser cannot match
        /// that reply to its request.
        /// </summary>
        public void HandleLogOff(string message)
        {
            Tracer.CEB.Trace("HandleLogOff start");
            bool retVal = false;
            string requestId = "";
            try
            {
                var logOffRequestMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage>(message);
                requestId = logOffRequestMessage.requestId;
                var StoreURL = logOffRequestMessage.StoreURL;

                retVal = _cebWSUIHandler.LogOffFromBrowser(StoreURL);

            }
            catch (Exception ex)
            {
                retVal = false;
                Tracer.CEB.Trace("HandleLogOff failed to deserialize logOffRequestMessage : " + ex.Message);
            }

            GalretiaBrowserHelper.SendResponseMessage<JObject>(MessageToBrowser.GenericResponse, retVal, requestId,"");
        }

        /// <summary>
        /// Looks up the provider by store URL before asking the WSUI handler to delete it. The
        /// error text sent back is "Store not found with given URL" for no match, the exception
        /// message after a failure, and empty otherwise.
        /// </summary>
        public void HandleDeleteStore(string message)
        {
            Tracer.CEB.Trace("HandleDeleteStore start");
            bool retVal = false;
            String errorMessage = "";
            string requestId = "";
            try
            {
                var deleteStoreRequestMessage = JsonConvert.DeserializeObject<BrowserRequestStoreMessage>(message);
                var storeUrl = deleteStoreRequestMessage.StoreURL;
                requestId = deleteStoreRequestMessage.requestId;
                IProvider provider = State.Providers.FirstOrDefault(x => string.Equals(x.ConfigURL, storeUrl, StringComparison.OrdinalIgnoreCase));
                if (provider != null)
                {
                    retVal = _cebWSUIHandler.DeleteStore(provider);
                } else
                {
                    retVal = false;
                    errorMessage = "Store not found with given URL";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                Tracer.CEB.Trace("HandleDeleteStore failed to deserialize deleteStoreRequestMessage : " + ex.Message);
                errorMessage = ex.Message;
            }

            GalretiaBrowserHelper.SendResponseMessage<JObject>(MessageToBrowser.GenericResponse, retVal, requestId, errorMessage);
        }

        public void HandleLogCollection(string message)
        {
            bool retVal;
            string requestId = "";
            try
            {
                // Fetch the requestId from the browser
                var logCollectionRequestMessage = JsonConvert.DeserializeObject<BrowserRequestMessage>(message);
                requestId = logCollectionRequestMessage.requestId;

                // The tool path is fixed under the ICA client install folder. The tool is started
                // with -silent, and its own folder is used as the working directory.
                string diagnosticToolPath = Path.Combine(ConfigUtils.GetIcaClientInstallPath(), @"Receiver\DiagnosticTools\DiagnosticTool.exe");
                Process proc = new Process();
                proc.StartInfo.FileName = diagnosticToolPath;
                proc.StartInfo.Arguments = "-silent";
                proc.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(proc.StartInfo.FileName);
                proc.StartInfo.UseShellExecute = true;
                // retVal records only whether Process.Start succeeded. The tool's exit code is not
                // checked.
                retVal = proc.Start();
                // Allows the new process to bring its window to the foreground, since it was
                // started from this background handler.
                GalretiaBrowserHelper.AllowSetForegroundWindow(proc.Id);
#pragma warning disable
                // Blocks this handler, and so the ProcessMessage call that invoked it, until the
                // diagnostic tool exits. The GenericResponse below is sent only after that.
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                retVal = false;
                Tracer.CEB.Trace("HandleLogCollection failed to launch diagnostic tool : " + ex.Message);
            }

            GalretiaBrowserHelper.SendResponseMessage<JObject>(MessageToBrowser.GenericResponse, retVal, requestId, "");
        }

        /// <summary>
        /// Reports true as soon as the CheckForUpdates event has been raised. The result of the
        /// update check itself is not part of this response.
        /// </summary>
        public void HandleAutoUpdate(string message)
        {
            bool retVal;
            string requestId = "";
            try
            {
                // Fetch the requestId from the browser
                var logCollectionRequestMessage = JsonConvert.DeserializeObject<BrowserRequestMessage>(message);
                requestId = logCollectionRequestMessage.requestId;

                retVal = true;
                CheckForUpdatesArgs args = new CheckForUpdatesArgs();
                args.source = "CEB";
                EventManager.SendEvent("CheckForUpdates", this, args);
            }
            catch (Exception ex)
            {
                retVal = false;
                Tracer.CEB.Trace("HandleAutoUpdate failed to launch update : " + ex.Message);
            }

            GalretiaBrowserHelper.SendResponseMessage<JObject>(MessageToBrowser.GenericResponse, retVal, requestId, "");
        }

        /// <summary>
        /// Every exception, from decoding, lookup or the handler itself, is caught here and logged,
        /// so a failing message never reaches the caller. Messages whose id is not in the map are
        /// logged as unknown and dropped.
        /// </summary>
        public void ProcessMessage(byte[] messageInBytes)
        {
            try
            {
                String messageContent = System.Text.Encoding.UTF8.GetString(messageInBytes);
                var message = JsonConvert.DeserializeObject<BrowserMessage>(messageContent);
                // Secure messages are traced by id only, so their tokens and cookies never reach
                // the log.
                if(!(SecureMessageIds.ContainsKey(message.Id)))
                {
                    Tracer.CEB.Trace("Message Received from browser {0}", messageContent);
                } else
                {
                    Tracer.CEB.Trace("Message Received from browser is secure, Message id is {0}", message.Id);
                }
                if (messageHandler.ContainsKey((message.Id)))
                {
                    // The full original JSON text is passed on, not the parsed BrowserMessage,
                    // because each handler needs fields beyond the Id.
                    messageHandler[message.Id](messageContent);
                }
                else
                {
                    Tracer.CEB.Error("OnMessageReceived. Received unknown message ID {0}", message.Id);
                }
            }
            catch (Exception ex)
            {
                Tracer.CEB.Error(ex, "OnMessageReceived Exception occurred");
            }
        }

        private void HandleResourceEnumerationRequestMessage(string message)
        {
            try
            {
                // PreferCached is passed through unchanged, and the WSUI handler decides whether
                // cached resources may be returned. Any exception is logged here and no reply is
                // sent.
                var resourceEnumRequest = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<EnumerateResourcesRequestPayload>>(message);
                var storeUrl = resourceEnumRequest.StoreURL;
                var requestId = resourceEnumRequest.requestId;
                var preferCached = resourceEnumRequest.payload.PreferCached;

                _cebWSUIHandler.EnumerateResources(requestId, storeUrl, preferCached);
            }
            catch (Exception ex)
            {
                Tracer.CEB.Trace("Exception occured while handling the resource enumeration request message : " + ex.Message);
            }
        }

        /// <summary>
        /// Has no try block of its own, so a malformed request fails inside ProcessMessage's catch
        /// and no reachability status is sent.
        /// </summary>
        public void SendReachabilityInfo(string reachabilityRequest)
        {
            var message = JsonConvert.DeserializeObject<BrowserRequestStoreMessage<GetNetworkReachabilityPayload>>(reachabilityRequest);
            string storeUrl = message.payload.StoreURL;
            StoreReachabilityMode reachabilityMode = GalretiaBrowserHelper.GetReachabilityStatusForStore(storeUrl);

            Tracer.Misc.Trace("Reachability Info for store: {0} is: {1}", storeUrl, reachabilityMode);

            GalretiaBrowserHelper.SendStoreReachabilityStatus(reachabilityMode, message.requestId);
        }

        public void StartAppPService(string message)
        {
            // The request payload type is deserialized, but only its requestId is used.
            var msg = JsonConvert.DeserializeObject<BrowserRequestMessage<StartAppProtectionServiceRequestPayload>>(message);
            string requestId = msg.requestId;
            // This method returns success only if App Protection was able to launch or is already running
            bool status = SSPUtility.AppProtectionHelper.StartAppProtectionSrv() == 0;
            Tracer.Misc.Trace("Is AppProtection running {0}", status);
            GalretiaBrowserHelper.SendAppPRunningStatus(status, requestId);
        }
    }
}
