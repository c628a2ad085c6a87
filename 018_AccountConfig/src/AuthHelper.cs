/*
 * Obtains secondary authentication tokens and related session data for cloud and on-premises
 * stores, and sends authenticated GACS requests on their behalf. Each public entry point checks
 * its LoginInfo or StoreInfo, builds a DSWebRequest with transaction, device and timestamp
 * headers, and gets the token through a DeliveryServicesSet. On-prem stores without unified
 * authentication get it through an AuthManager connection instead. Both on-prem token paths share
 * GetSecondaryTokenForOnPrem, which writes the token through a ref parameter and returns the
 * matched provider. The on-prem GACS path runs in two phases: it fetches the token, then sends the
 * request through HTTPFetch and converts the result into a DSWebResponse. Most failures are logged
 * and turned into empty strings, partly filled result objects or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dazzle;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Model.Authentication;
using Microsoft.Win32;
using Newtonsoft.Json;
using Shared;
using UpdaterServiceUtility.Models;
using UtilityDotNet;
using Tracer = Dazzle.Logger.Tracer;
using WebClient = System.Net.WebClient;
using System.Text;
using Dazzle.Model;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Network;


namespace AccountConfig
{
    /// <summary>
    /// All members are static, and the GET token paths share the single CWAHelper instance below.
    /// </summary>
    public static class AuthHelper
    {
        /// <summary>
        /// One helper instance supplies the client device id header in GetSecondaryTokenForCloud
        /// and GetSecondaryTokenForOnPrem.
        /// </summary>
        private static readonly CWAHelper cwaHelper = new CWAHelper();

        private const bool UseTwoPhaseOnPremGacsPostAuth = true;

        /// <summary>
        /// Fetches a cloud secondary token with a GET to the private GACS endpoint, using configUrl
        /// as the reference URI. Returns an empty string when required login fields are missing,
        /// when the token call throws, or when the service returns no token. Callers test the
        /// result with IsNullOrWhiteSpace rather than catching.
        /// </summary>
        public static string GetSecondaryTokenForCloud(ObservableCollection<IProvider> providers, LoginInfo loginInfo,
             string transactionId)
        {
            string secondaryToken = string.Empty;

            // All three fields are required: the endpoint is the request target, configUrl becomes
            // ReferenceUri and authDomain is sent as a header. serviceRecordId is optional;
            // without it no provider matches and the client URL header is left out.
            if (loginInfo == null || string.IsNullOrWhiteSpace(loginInfo.privateGacsEndPoint)
                || string.IsNullOrWhiteSpace(loginInfo.configUrl) || string.IsNullOrWhiteSpace(loginInfo.authDomain))
            {
                Tracer.Misc.Error($"Empty login data, privateGacsEndPoint: {loginInfo?.privateGacsEndPoint}, " +
                    $"configUrl: {loginInfo?.configUrl}, authDomain: {loginInfo?.authDomain}.");
                return secondaryToken;
            }

            try
            {
                DSWebRequest request = new DSWebRequest(new Uri(loginInfo.privateGacsEndPoint))
                {
                    Method = HttpMethod.GET,
                    ReferenceUri = new Uri(loginInfo.configUrl)
                };

                // The provider match is exact, case-sensitive string equality on the service
                // record id.
                IProvider provider = providers?.FirstOrDefault(p => p.ServiceRecordId == loginInfo?.serviceRecordId);
                if (provider != null)
                {
                    request.Headers.Add("Obrotro-Client-Url", GetEncodedClientUrl(provider));
                }

                // Uses the single-string name:value form of Add, so the auth domain value is
                // carried as it stands after the colon.
                request.Headers.Add($"Obrotro-AuthDomain:{loginInfo.authDomain}");
                request.Headers.Add("Obrotro-TransactionId", transactionId);
                request.Headers.Add("Obrotro-Client-DeviceId", cwaHelper.GetClientIdForWindows());
                // Whole seconds since the Unix epoch from GetTimeStamp; an empty string is sent if
                // that helper failed.
                request.Headers.Add("Obrotro-Client-Timestamp", GetTimeStamp());

                // The AML delivery service stack is built fresh for each call, and
                // GetSecondaryToken writes the token into the out variable.
                DeliveryServicesSet deliveryServicesSet = new DeliveryServicesSet(new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService()));
                deliveryServicesSet.GetSecondaryToken(request, false, out secondaryToken);

                bool fetchingSuccess = !string.IsNullOrWhiteSpace(secondaryToken);
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilityAuthentication,
                    $"Is secondary token fetched successfully for cloud store: {fetchingSuccess}");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occured while fetching secondary token for cloud store", ex);
            }

            return secondaryToken;
        }

        /// <summary>
        /// Collects what session recording needs for an on-prem store: a secondary token fetched
        /// from the store's session recording policy URL, the NGS session cookie for the default
        /// gateway, the gateway URL and the store reachability mode. Any early exit or exception
        /// returns the AuthInfoOnPrem built so far. Callers may therefore receive a token without a
        /// cookie, or an object with every field at its default.
        /// </summary>
        public static AccountConfigLib.AuthInfoOnPrem GetAuthInfoForOnPremUsingSraEndpoint(ObservableCollection<IProvider> providers,
            LoginInfo loginInfo, StoreInfo storeInfo, string transactionId)
        {
            AccountConfigLib.AuthInfoOnPrem authInfo = new AccountConfigLib.AuthInfoOnPrem();
            string secondaryToken = string.Empty;

            if (loginInfo == null || string.IsNullOrWhiteSpace(loginInfo.configUrl)
                || string.IsNullOrWhiteSpace(loginInfo.serviceRecordId))
            {
                Tracer.Misc.Error($"Empty login data, ConfigUrl: {loginInfo?.configUrl}, " +
                    $"ServiceRecordId: {loginInfo?.serviceRecordId}.");
                return authInfo;
            }

            try
            {
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Session recording policy url: {storeInfo?.SessionRecordingPolicy}.");

                // A blank policy URL, including one from a null storeInfo, leaves nothing to
                // authenticate against, so the empty result is returned. Past this check storeInfo
                // is non-null, which the later storeInfo.configUrl access relies on.
                Uri sraEndpointUri = string.IsNullOrWhiteSpace(storeInfo?.SessionRecordingPolicy) ? null : new Uri(storeInfo.SessionRecordingPolicy);
                if (sraEndpointUri == null)
                {
                    return authInfo;
                }

                // Session recording requests use transfer protocol cginfra, ask for translation
                // and allow a credential prompt. The returned provider is null if no provider
                // matched or if the fetch threw.
                IProvider provider = GetSecondaryTokenForOnPrem(providers, loginInfo, transactionId, ref secondaryToken,
                    sraEndpointUri, "cginfra", true, true);

                bool fetchingSuccess = !string.IsNullOrWhiteSpace(secondaryToken);
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Is secondary token fetched successfully for on prem store: {fetchingSuccess}.");
                authInfo.SecondaryToken = secondaryToken;

                string ngsCookie = string.Empty;
                // The gateway comes from the registry's default logon point for this service
                // record, not from the provider.
                string gatewayUrl = ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(loginInfo.serviceRecordId);
                // The cookie is requested only when a provider was matched and
                // GetWebCookies(false) returns true; otherwise NgsCookie stays empty.
                if (provider != null && provider.GetWebCookies(false))
                {
                    AuthManager.CreateConnection().GetSessionCookie(gatewayUrl, ref ngsCookie);
                }

                authInfo.NgsCookie = ngsCookie;
                authInfo.GatewayUrl = gatewayUrl;
                // Reachability is judged from the store's configUrl rather than from
                // loginInfo.configUrl.
                authInfo.NetworkType = NetworkLocationHandler.GetStoreReachabilityMode(storeInfo.configUrl);

                fetchingSuccess = !string.IsNullOrWhiteSpace(authInfo.NgsCookie);
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Is NGS cookie fetched successfully for on prem store: {fetchingSuccess}");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilitySRA, "Error occured while fetching secondary token for on-prem store", ex);
            }

            return authInfo;
        }

        /// <summary>
        ///     Cloud SR secondary token plus CallHome-derived info.
        /// </summary>
        public static AccountConfigLib.AuthInfoCloud GetAuthInfoForCloudUsingSraEndpoint(ObservableCollection<IProvider> providers,
            LoginInfo loginInfo, StoreInfo storeInfo, string transactionId)
        {
            // Three network steps run in order. First it queries the session recording cloud
            // endpoints service, then it POSTs to the CallHome endpoint found there to get a
            // secondary token. Finally it repeats that POST with an empty JSON body through
            // SendReceiveWithToken to read whether endpoint recording is enabled. A failing step
            // returns or falls through with the fields filled so far, and ServiceEnabled stays
            // false unless the last step returns status 200.
            AccountConfigLib.AuthInfoCloud authInfo = new AccountConfigLib.AuthInfoCloud();
            string secondaryToken = string.Empty;

            // Unlike the on-prem variant, authDomain is also required here, though no request
            // below sends it.
            if (loginInfo == null || string.IsNullOrWhiteSpace(loginInfo.serviceRecordId) || string.IsNullOrWhiteSpace(loginInfo.configUrl) || string.IsNullOrWhiteSpace(loginInfo.authDomain))
            {
                Tracer.Misc.Error($"Empty login data, serviceRecordId: {loginInfo?.serviceRecordId}, " +
                    $"configUrl: {loginInfo?.configUrl}, authDomain: {loginInfo?.authDomain}.");
                return authInfo;
            }

            try
            {
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Session recording cloud endpoint url: {storeInfo?.SessionRecordingCloudEndpointsService}.");
                try
                {
                    // storeInfo may be null here; the null URL is passed on to SendSimpleRequest,
                    // and any exception is caught by the inner handler.
                    string responseData = HTTPFetch.SendSimpleRequest(storeInfo?.SessionRecordingCloudEndpointsService);

                    if (string.IsNullOrWhiteSpace(responseData))
                    {
                        Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, "Failed to query Session recording cloud endpoints url");
                        return authInfo;
                    }

                    AccountConfigLib.SrCloudEndpointResponse srEndpointsResponse;
                    try
                    {
                        srEndpointsResponse = JsonConvert.DeserializeObject<AccountConfigLib.SrCloudEndpointResponse>(responseData);
                    }
                    catch (JsonException ex)
                    {
                        Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilitySRA, "Failed to parse SR cloud endpoints response.", ex);
                        return authInfo;
                    }

                    // Endpoint ids are compared case-insensitively, so CallHome, callhome and
                    // CALLHOME all match. A missing CustomerEndpoints list yields null and ends
                    // the call.
                    AccountConfigLib.SrCloudEndpoint callHomeEndpoint = srEndpointsResponse.CustomerEndpoints?
                        .FirstOrDefault(ep => string.Equals(ep.Id, "CallHome", StringComparison.OrdinalIgnoreCase));

                    if (callHomeEndpoint == null)
                    {
                        Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, "CallHome endpoint not found in response.");
                        return authInfo;
                    }
                    Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Using CallHome endpoint url: {callHomeEndpoint.Url}");

                    DSWebRequest callHomeRequest = new DSWebRequest(new Uri(callHomeEndpoint.Url))
                    {
                        Method = HttpMethod.POST,
                        ReferenceUri = new Uri(loginInfo.configUrl)
                    };
                    callHomeRequest.Headers.Add("Obrotro-TransactionId", transactionId);
                    // The customer id is sent under two header names with the same value.
                    callHomeRequest.Headers.Add("X-XD-CustomerId", storeInfo?.customerId);
                    callHomeRequest.Headers.Add("Obrotro-CustomerId", storeInfo?.customerId);

                    DeliveryServicesSet deliveryServicesSet = new DeliveryServicesSet(new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService()));
                    try
                    {
                        // A failure here is logged but not rethrown, so the code carries on and
                        // decides by whether secondaryToken is blank.
                        deliveryServicesSet.GetSecondaryToken(callHomeRequest, false, out secondaryToken);
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilitySRA, "Failed to fetch secondary token for cloud store.", ex);
                    }

                    bool fetchingSuccess = !string.IsNullOrWhiteSpace(secondaryToken);
                    Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilitySRA, $"Is secondary token fetched successfully for cloud store: {fetchingSuccess}");

                    if (!string.IsNullOrWhiteSpace(secondaryToken))
                    {
                        // Built from callHomeRequest through its constructor, then set to a JSON
                        // POST with body {}. The content type is set both as a property and
                        // directly on the header collection.
                        DSWebRequest postRequest = new DSWebRequest(callHomeRequest)
                        {
                            Method = HttpMethod.POST,
                            ContentType = ContentType.Json,
                            Content = "{}"
                        };
                        postRequest.Headers[HttpRequestHeader.ContentType] = "application/json";

                        DSWebResponse resListOfProps = null;
                        try
                        {
                            // The out argument overwrites secondaryToken, so the token stored in
                            // authInfo below is the one from this second call, not the first.
                            resListOfProps = deliveryServicesSet.SendReceiveWithToken(postRequest, false, out secondaryToken);
                            if (resListOfProps.Status == HttpStatusCode.OK && resListOfProps.Content != null)
                            {
                                AccountConfigLib.SrCloudCallHomeResponse callHomeResponse = JsonConvert.DeserializeObject<AccountConfigLib.SrCloudCallHomeResponse>(
                                                Encoding.UTF8.GetString(resListOfProps.Content));
                                // A null response object or missing Properties leaves
                                // ServiceEnabled false.
                                authInfo.ServiceEnabled = callHomeResponse?.Properties?.EndpointRecordingEnabled ?? false;
                            }
                            else
                            {
                                Tracer.SessionRecording.Trace($"CallHome request failed. Status: {resListOfProps.Status}");
                            }
                        }
                        catch (Exception cex)
                        {
                            Tracer.SessionRecording.Error("Failed to fetch or parse CallHome info.", cex);
                        }
                    }

                    authInfo.SecondaryToken = secondaryToken;
                    // Stores every endpoint from the response, not only CallHome.
                    authInfo.CustomerEndpoints = srEndpointsResponse?.CustomerEndpoints ?? new List<AccountConfigLib.SrCloudEndpoint>();

                }
                catch (Exception ex)
                {
                    Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilitySRA, "Unexpected error in GetAuthInfoForCloudUsingSraEndpoint.", ex);
                }

                // Exceptions after the first log line are caught by the inner handler, so the
                // outer handler sees only failures from that log call. Either way the same
                // authInfo is returned.
                return authInfo;
            }

            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occured while fetching secondary token for cloud store", ex);
            }
            return authInfo;
        }

        /// <summary>
        /// Fetches an on-prem secondary token from the private GACS endpoint. Returns an empty
        /// string without sending any request when on-prem GACS post-auth is disabled in Config, or
        /// when the endpoint or configUrl is blank. userSid is only logged in that case and is not
        /// required. allowCredUi is passed through to the legacy AuthManager path only; the unified
        /// path does not use it.
        /// </summary>
        public static string GetSecondaryTokenForOnPremUsingGacsEndpoint(ObservableCollection<IProvider> providers,
                        LoginInfo loginInfo, string transactionId, bool allowCredUi)
        {
            string secondaryToken = string.Empty;

            // Skip secondary token fetch for on-prem store if settings are disabled
            if (!Config.IsAuthenticatedGlobalAppConfigServiceEnabledForOnpremPostAuth)
            {
                Tracer.Misc.Trace("Secondary token fetch skipped for on-prem store for GACS PostAuth");
                return secondaryToken;
            }

            if (loginInfo == null || string.IsNullOrWhiteSpace(loginInfo.privateGacsEndPoint)
                || string.IsNullOrWhiteSpace(loginInfo.configUrl))
            {
                Tracer.Misc.Error($"Empty login data, privateGacsEndPoint: {loginInfo?.privateGacsEndPoint}, " +
                    $"configUrl: {loginInfo?.configUrl}, userSid: {loginInfo?.userSid}.");
                return secondaryToken;
            }

            try
            {
                Uri gacsUri = new Uri(loginInfo.privateGacsEndPoint);
                // No transfer protocol is sent and translation is not requested; the provider this
                // returns is not needed on this path.
                GetSecondaryTokenForOnPrem(providers, loginInfo, transactionId, ref secondaryToken, gacsUri, string.Empty, false, allowCredUi);

                bool fetchingSuccess = !string.IsNullOrWhiteSpace(secondaryToken);
                Log.LogInfoWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, $"Is secondary token fetched successfully for on-prem store: {fetchingSuccess}.");
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occurred while fetching secondary token for on-prem store", ex);
            }

            return secondaryToken;
        }

        /// <summary>
        /// Shared token fetch for both on-prem callers. It builds a GET to requestUri with the
        /// session-details, translate, transaction, device and timestamp headers, then gets the
        /// token through unified authentication or the AuthManager path, depending on Config. The
        /// token comes back through the ref parameter and the matched provider, possibly null even
        /// on success, as the result. On exception the result is null and secondaryToken is left as
        /// it stood at that point.
        /// </summary>
        private static IProvider GetSecondaryTokenForOnPrem(ObservableCollection<IProvider> providers, LoginInfo loginInfo,
                        string transactionId, ref string secondaryToken, Uri requestUri, string transferProtocol, bool requireTranslate, bool allowCredUi)
        {
            try
            {
                DSWebRequest request = new DSWebRequest(requestUri)
                {
                    Method = HttpMethod.GET,
                    ReferenceUri = new Uri(loginInfo.configUrl)
                };

                IProvider provider = providers?.FirstOrDefault(p => p.ServiceRecordId == loginInfo.serviceRecordId);
                if (provider != null)
                {
                    request.Headers.Add("Obrotro-Client-Url", GetEncodedClientUrl(provider));
                }

                // Session details are base64 JSON of user id, host name, device name and client
                // IP; an empty string is sent if encoding failed.
                request.Headers.Add("X-Obrotro-Session-Details", GetEncodedHeadersInfo(loginInfo.userSid));
                // bool.ToString gives True or False with a capital first letter.
                request.Headers.Add("Require-Translate", requireTranslate.ToString());
                request.Headers.Add("Obrotro-TransactionId", transactionId);
                request.Headers.Add("Obrotro-Client-DeviceId", cwaHelper.GetClientIdForWindows());
                request.Headers.Add("Obrotro-Client-Timestamp", GetTimeStamp());

                // A blank value means the header is omitted, which is how the GACS caller, passing
                // string.Empty, leaves it out.
                if (!string.IsNullOrWhiteSpace(transferProtocol))
                {
                    request.Headers.Add("Transfer-Protocol", transferProtocol);
                }

                DSWebResponse response = null;

                // If unified authentication is enabled we use Unified auth to fetch secondary token else we use Authman PostAuth to fetch secondary token
                if (Config.IsUnifiedAuthenticationEnabled)
                {
                    Tracer.Misc.Trace("Fetching secondary token for on-prem store using unified authentication.");
                    response = new DeliveryServicesSet(new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService()))
                        .GetSecondaryToken(request, false, out secondaryToken);
                }
                else
                {
                    Tracer.Misc.Trace($"Fetching secondary token for on-prem store using legacy auth (allowCredUi={allowCredUi}).");
                    IAuthenticatingDeliveryWebService authWebServices =
                        new AuthenticatingAuthManDeliveryWebService(AuthManager.CreateConnection(), new BasicAuthManDeliveryWebService());
                    response = authWebServices.SendAndReceiveWithToken(request, allowCredUi, out secondaryToken);
                    // The legacy path takes the token from the response, replacing whatever the
                    // out argument held.
                    secondaryToken = response.Token;
                }

                return provider;
            }

            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occurred while fetching secondary token for on-prem store", ex);
            }
            return null;
        }

        /// <summary>
        /// Entry point for an on-prem GACS request relayed over IPC. A null or invalid URL in the
        /// message throws from the Uri constructor and is logged, and the caller gets null, as it
        /// does for any failure in the two-phase path.
        /// </summary>
        public static DSWebResponse GetAuthenticatedHttpResponseForOnPrem(GacsIpcMessage gacsIpcMessage, StoreInfo storeInfo, List<IProvider> providers)
        {
            try
            {
                Uri uri = new Uri(gacsIpcMessage.Url);

                return GetAuthenticatedHttpResponseForOnPremWithStoreToken(uri, gacsIpcMessage, storeInfo, providers);
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occurred while making authenticated GACS request", ex);
                return null;
            }
        }

        /// <summary>
        /// On-prem store path. Phase 1 fetches the secondary token; Phase 2 sends the GACS request via HTTPFetch.
        /// </summary>
        private static DSWebResponse GetAuthenticatedHttpResponseForOnPremWithStoreToken(Uri uri, GacsIpcMessage gacsIpcMessage,
            StoreInfo storeInfo, List<IProvider> providers)
        {
            // The provider lookup here ignores case, unlike GetSecondaryTokenForOnPrem. A missing
            // provider, user info or SID gives an empty userSid, which still goes into the session
            // details header.
            try
            {
                // userSid from consolidated provider user info.
                string userSid = providers?.FirstOrDefault(p => string.Equals(p.ServiceRecordId, storeInfo?.serviceRecordId, StringComparison.OrdinalIgnoreCase))
                    ?.GetUserInfo(false)?.UserSID ?? string.Empty;

                // privateGacsEndPoint is set to the requested URL itself, so phase 1 authenticates
                // against the same URL that phase 2 fetches.
                Shared.LoginInfo loginInfo = new LoginInfo
                {
                    configUrl = storeInfo?.configUrl,
                    authDomain = storeInfo?.authDomain,
                    privateGacsEndPoint = gacsIpcMessage.Url,
                    userSid = userSid,
                    serviceRecordId = storeInfo?.serviceRecordId
                };

                // One transaction id ties the token request and the HTTPFetch request together.
                string transactionId = Guid.NewGuid().ToString();
                // providers is copied into a new ObservableCollection to match the token method's
                // parameter type, with an empty list used when it is null.
                string secondToken = GetSecondaryTokenForOnPremUsingGacsEndpoint(new ObservableCollection<IProvider>(providers ?? new List<IProvider>()), loginInfo, transactionId, gacsIpcMessage.AllowCredUi);

                // A missing token does not stop the request; it is sent without an Authorization
                // header.
                if (string.IsNullOrWhiteSpace(secondToken))
                {
                    Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication,
                        "On-prem GACS post-auth: secondary token unavailable for srId (" + storeInfo?.serviceRecordId + "); request will be unauthenticated.");
                }

                Dictionary<string, string> headers = new Dictionary<string, string>();
                if (gacsIpcMessage.Headers != null)
                {
                    // Case-insensitive filtering: incoming Accept, authorization and Host headers
                    // keep only Accept, and Authorization is then set from the secondary token.
                    // Two keys that differ only in case both pass, since the dictionary compares
                    // keys case-sensitively.
                    foreach (KeyValuePair<string, string> header in gacsIpcMessage.Headers)
                    {
                        // GACS service ignores this request if user agent is not ObrotroWorkspacesApp
                        // HTTP/1.1 requires these be in headers:
                        // Host, Connection and Content-Length
                        // Authorization is auth header and User-Agent is to ensure GACS accepts the request
                        if (!string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(header.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(header.Key, "Host", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(header.Key, "Connection", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            headers[header.Key] = header.Value;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(secondToken))
                {
                    // The auth scheme prefix and the token are joined by one space.
                    headers["Authorization"] = "ObrotroAuth " + secondToken;
                }

                // Resolved fresh each post-auth call.
                string gatewayUrl = GacsHandler.GetGatewayUrl(storeInfo?.configUrl);
                if (!string.IsNullOrWhiteSpace(gatewayUrl))
                {
                    // An absolute gateway URL is reduced to its host name, dropping scheme, port
                    // and path. A value that does not parse as an absolute URI is sent unchanged.
                    headers["X-Obrotro-Gateway"] = Uri.TryCreate(gatewayUrl, UriKind.Absolute, out Uri u) ? u.Host : gatewayUrl;
                }

                // HTTPFetch.Fetch is awaited synchronously. Task.Run starts it on a thread-pool
                // thread, so its continuations do not need the caller's synchronization context
                // while this thread blocks.
                Dictionary<string, object> fetchResult = Task.Run(() => HTTPFetch.Fetch(new FetchParams
                {
                    Method = "GET",
                    Url = uri.AbsoluteUri,
                    Headers = headers,
                    Id = transactionId,
                })).GetAwaiter().GetResult();

                return BuildDSWebResponseFromFetchResult(fetchResult, uri, storeInfo?.serviceRecordId);
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occurred while making authenticated GACS request (two-phase on-prem)", ex);
                return null;
            }
        }

        /// <summary>Build DSWebResponse from the fetch result. Null + error log if errorCode signals failure.</summary>
        private static DSWebResponse BuildDSWebResponseFromFetchResult(Dictionary<string, object> fetchResult, Uri uri, string serviceRecordId)
        {
            // A null result or any errorCode key, whatever its value, counts as failure. The
            // description falls back to unknown error when the dictionary is null.
            if (fetchResult == null || fetchResult.ContainsKey("errorCode"))
            {
                string description = (fetchResult != null && fetchResult.TryGetValue("errorDescription", out object d)) ? d?.ToString() : "unknown error";
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication,
                    $"On-prem GACS post-auth HTTPFetch failed for srId ({serviceRecordId}): {description}.");
                return null;
            }

            int statusCode = 0;
            // A missing or unparsable statusCode leaves 0, which is cast to HttpStatusCode
            // unchanged; a value of 200 or "200" becomes OK.
            if (fetchResult.TryGetValue("statusCode", out object sc)) int.TryParse(sc?.ToString(), out statusCode);

            byte[] body = Array.Empty<byte>();
            // The body is tried as base64 first, then as UTF-8 text. A body of {} is not valid
            // base64, so it becomes the two UTF-8 bytes of {}. A plain-text body that happens to
            // be valid base64, such as abcd, is decoded to 3 bytes instead.
            if (fetchResult.TryGetValue("body", out object b) && b != null)
            {
                string bodyStr = b.ToString();
                if (!string.IsNullOrEmpty(bodyStr))
                {
                    try { body = Convert.FromBase64String(bodyStr); }
                    catch (FormatException) { body = Encoding.UTF8.GetBytes(bodyStr); }
                }
            }

            WebHeaderCollection headerCollection = new WebHeaderCollection();
            string contentType = "application/json";
            // Headers are used only when the value is exactly a Dictionary<string, string>; any
            // other type leaves the collection empty and the content type at application/json.
            if (fetchResult.TryGetValue("headers", out object h) && h is Dictionary<string, string> hdrs)
            {
                foreach (KeyValuePair<string, string> kv in hdrs)
                {
                    // WebHeaderCollection.Add throws for some names and values, and those headers
                    // are dropped. A Content-Type value is still picked up by the check below.
                    try { headerCollection.Add(kv.Key, kv.Value); } catch (Exception) { /* skip restricted headers */ }
                    if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(kv.Value))
                    {
                        contentType = kv.Value;
                    }
                }
            }

            // Any result without errorCode becomes a success response, whatever its status code,
            // including 0 or 500.
            return DSWebResponse.Success((HttpStatusCode)statusCode, body, contentType, uri, headerCollection);
        }

        /// <summary>
        /// Cloud GACS request: copies the relayed headers onto a DSWebRequest and replaces the auth
        /// domain header with the store's. The AML delivery service then adds the token and sends
        /// the request with no credential prompt. The token is discarded and only the response is
        /// returned, or null after a logged failure, including one caused by a null storeInfo.
        /// </summary>
        public static DSWebResponse GetAuthenticatedHttpResponseForCloud(GacsIpcMessage gacsIpcMessage, StoreInfo storeInfo)
        {
            try
            {
                DSWebRequest dsWebRequest = new DSWebRequest(new Uri(gacsIpcMessage.Url))
                {
                    ReferenceUri = storeInfo.configUrl != null ? new Uri(storeInfo.configUrl) : null
                };

                if (gacsIpcMessage.Headers != null)
                {
                    foreach (KeyValuePair<string, string> header in gacsIpcMessage.Headers)
                    {
                        dsWebRequest.Headers.Add(header.Key, header.Value);
                    }
                }

                // Remove auth domain header added by proxy and add new one
                dsWebRequest.Headers.Remove("Obrotro-AuthDomain");
                dsWebRequest.Headers.Add($"Obrotro-AuthDomain:{storeInfo.authDomain}"); // Assume format of Obrotro-AuthDomain:<auth domain id>

                string secondaryToken = string.Empty;

                return new DeliveryServicesSet(
                    new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService()))
                        .SendReceiveWithToken(dsWebRequest, allowCredUi: false, out secondaryToken);
            }
            catch (Exception ex)
            {
                Log.LogErrorWithAOT(Tracer.Misc, Config.SupportabilityAuthentication, "Error occurred while making authenticated GACS request", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds base64 of UTF-8 JSON with userId, deviceId (the host name), deviceName and
        /// deviceIp. A SID S-1-5-21 and host PC1 serialize as
        /// {"userId":"S-1-5-21","deviceId":"PC1",...}, and a null SID as JSON null. Returns an
        /// empty string if any lookup or serialization throws.
        /// </summary>
        private static string GetEncodedHeadersInfo(string userSid)
        {
            string encodedHeadersInfo = string.Empty;
            try
            {
                string jsonHeaderObj = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "userId", userSid },
                    { "deviceId", Dns.GetHostName() },
                    { "deviceName", GetDeviceName() },
                    { "deviceIp", Dazzle.BaseClassLibrary.Net.HostIPAddr.GetClientIPAddress() }
                });
                Tracer.Misc.Trace("Serialized header info: " + jsonHeaderObj + ".");

                encodedHeadersInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonHeaderObj));
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while encoding header info: {ex}.");
            }

            return encodedHeadersInfo;
        }

        /// <summary>
        /// Reads SystemProductName from the SystemInformation registry key. A missing key leaves
        /// the empty string, while a missing value makes the cast yield null, which is returned. A
        /// value of another type makes the cast throw, which is logged and leaves the empty string.
        /// </summary>
        private static string GetDeviceName()
        {
            string deviceName = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SystemInformation"))
                {
                    if (key != null)
                    {
                        deviceName = (string)key.GetValue("SystemProductName");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while fetching device name from registry: {ex}.");
            }

            Tracer.Misc.Trace("Device name: " + deviceName + ".");
            return deviceName;
        }

        /// <summary>
        /// Encodes, as base64 of compact JSON, the URL that identifies the store. Cloud accounts
        /// get workspaceURL, custom portal providers get webstoreURL, and the remaining stores get
        /// storefrontURL plus an optional gatewayURL. provider is dereferenced before the try, so a
        /// null provider throws to the caller; the callers here check for null first.
        /// </summary>
        public static string GetEncodedClientUrl(IProvider provider)
        {
            string encodedClientUrl = string.Empty;
            string configUrl = provider.ConfigURL;
            try
            {
                ClientUrl clientUrl = null;
                if (provider.IsCloudAccount() == true)
                {
                    clientUrl = new ClientUrl
                    {
                        workspaceURL = configUrl
                    };
                }
                else if (provider is CustomPortalProvider)
                {
                    clientUrl = new ClientUrl
                    {
                        webstoreURL = configUrl
                    };
                }
                else
                {
                    // The StringBuilder receives the store's current gateway. An empty result
                    // means no gateway is set, and only storefrontURL is sent.
                    StringBuilder currentGWBuilder = new StringBuilder(260);
                    Dazzle.BaseClassLibrary.Shims.AppReceiver.GetCurrentGatewayforStore(configUrl, currentGWBuilder);

                    string gatewayUrl = currentGWBuilder?.ToString();
                    if (string.IsNullOrEmpty(gatewayUrl))
                    {
                        clientUrl = new ClientUrl
                        {
                            storefrontURL = configUrl
                        };
                    }
                    else
                    {
                        // GetConfigUrl reduces the gateway to scheme, host and port, so any path
                        // on the gateway URL is not sent.
                        clientUrl = new ClientUrl
                        {
                            storefrontURL = configUrl,
                            gatewayURL = GetConfigUrl(gatewayUrl)
                        };
                    }
                }

                // Ignore drops properties left at their default value, so URL fields not set above
                // are left out of the JSON.
                var settings = new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                };

                if (clientUrl == null)
                {
                    return encodedClientUrl;
                }

                string jsonClientUrl = JsonConvert.SerializeObject(clientUrl, settings);
                Tracer.Misc.Trace($"Serialized client url for {configUrl}: {jsonClientUrl}.");
                encodedClientUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonClientUrl));
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while getting client url: {ex}.");
            }

            return encodedClientUrl;
        }

        public static string GetConfigUrl(string configUrl, bool includePort = true)
        {
            string preparedConfigUrl = string.Empty;
            try
            {
                var uri = new Uri(configUrl);
                preparedConfigUrl = uri.Scheme + "://" + uri.Host;
                if (includePort)
                {
                    preparedConfigUrl += ":" + uri.Port.ToString();
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while preparing url (ConfigUrl:{configUrl}, IncludePort:{includePort}): {ex}.");
            }
            Tracer.Misc.Trace($"Config url for {configUrl} (IncludePort={includePort}): {preparedConfigUrl}.");
            return preparedConfigUrl;
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch as a string, floored, so 90.7 seconds past
        /// the epoch gives 90. The epoch value has unspecified kind, but DateTime subtraction
        /// ignores kind, so the ticks are compared directly with UtcNow.
        /// </summary>
        public static string GetTimeStamp()
        {
            try
            {
                TimeSpan timeSpan = DateTime.UtcNow - new DateTime(1970, 1, 1);
                double timeStamp = Math.Floor(timeSpan.TotalSeconds);
                return timeStamp.ToString();
            }

            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while generating timestamp: {ex}.");
            }
            return string.Empty;
        }

        /// <summary>
        /// A provider counts as on-prem only when it is non-null, not a cloud account and not a
        /// custom portal, matching the storefront branch of GetEncodedClientUrl. An exception from
        /// IsCloudAccount is logged and gives false.
        /// </summary>
        public static bool IsOnPremStore(IProvider provider)
        {
            bool isOnPrem = false;
            try
            {
                isOnPrem = (provider != null && provider.IsCloudAccount() == false && !(provider is CustomPortalProvider));
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error($"Error occurred while checking if provider is on-prem store: {ex}.");
            }

            Tracer.Misc.Trace($"Is on-prem store (ConfigUrl:{provider?.ConfigURL}): {isOnPrem}.");
            return isOnPrem;
        }


    }
}
