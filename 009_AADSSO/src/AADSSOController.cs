/*
 * Obtains an AAD access token for a session launch by passing the request to browser script and
 * blocking until script answers or 30 seconds pass. HandleAADSSOLaunch calls GetAADAccessToken,
 * which registers a request context under the transaction id in the static requestMap, sends
 * launch-file values and a public-key thumbprint to script, and waits on that context's task.
 * Script answers through SetAADResponse or SetAADError, which complete the context matching the
 * returned correlation id, while browser auth-code events reach script through SetAuthCode.
 * ProcessAADSSOTokenResponse then launches and hands the token or an error string to the CCM
 * handler for that launch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Dazzle.BaseClassLibrary.AADSSO;
using Dazzle.Browsers;
using Dazzle.LaunchUtils.CCM;
using Dazzle.Logger;
using Dazzle.Model;
using Analytics;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;

using Newtonsoft.Json;
using Dazzle.LaunchUtils.Launcher;
using UtilityDotNet;
using Shared;

namespace AADSSO
{
    /// <summary>
    /// ComVisible with an AutoDual class interface exposes the public members of this class to COM
    /// clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AADSSOController : IAADSSOController
    {
        /// <summary>
        /// Set to the most recently constructed controller; it stays null until a constructor has
        /// run, so GetInstance returns null before that.
        /// </summary>
        private static IAADSSOController _instance;
        /// <summary>
        /// Pending token requests keyed by transaction id, which is also the correlation id script
        /// sends back. The field is static but each constructor replaces it with a new empty map,
        /// so contexts registered through an earlier instance are dropped.
        /// </summary>
        private static ConcurrentDictionary<string, IAADSSORequestContext> requestMap;
        /// <summary>
        /// Set in GetAADAccessToken and read by SetAuthCode, so an auth code arriving before any
        /// token request sends a null cnf value.
        /// </summary>
        private static string publicKey;
        private ICallsToJavascript callsToJavascript;
        private const string AADPublicKeyJwkThumbprint = "AADPublicKeyJwkThumbprint";
        private const string aad_accessToken = "accessToken";
        private const string aad_resourceAppId = "AzureSSOnResourceAppId";
        private const string aad_deviceId = "deviceId";
        private const string aad_authorizeUrl = "AzureSSOnAuthorizeUrl";
        private const string ica_AzureSSOnAuthorizeUrl = "AzureSSOnAuthorizeUrl";
        private const string ica_AzureDeviceId = "AzureDeviceId";
        private const string ica_AzureSSOnClientId = "AzureSSOnClientId";
        private const string ica_AzureSSOnResourceAppId = "AzureSSOnResourceAppId";
        private const string ica_AzureSSOnRedirectUrl = "AzureSSOnRedirectUrl";
        private const string aad_Nonce = "aadNonce";
        private const string aad_correlationId = "correlationId";
        public static readonly string accessToken = "accessToken";
        public static readonly string error = "error";
        public static readonly string aadNonce = "aadNonce";
        private const string aad_error = "error";
        private const string aad_authcode = "authcode";
        private const string aad_cnf = "cnf";
        private const string aad_clientId = "clientId";
        private const string aad_redirectUri = "redirectUri";
        /// <summary>
        /// Milliseconds GetAADAccessToken blocks waiting for a script answer: 30000 ms is 30
        /// seconds.
        /// </summary>
        private const int AAD_SSO_TIMEOUT = 30000;
        private static System.Timers.Timer aadSsoAccessTokenTimer = new System.Timers.Timer();
        private const string callToJS_ctxs_async_getAADAccessToken = "ctxs_async_getAADAccessToken";
        private const string callToJS_ctxs_async_setAADData = "ctxs_async_setAADData";
        private ICtxWebBrowser aadSsoWebView;
        private event EventHandler browserEventHandler;

        private string GenerateRequestId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Get the instance of  AADSSO Controller
        /// </summary>
        /// <returns>The instance</returns>
        public static IAADSSOController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Shape of the JSON that script sends to SetAADResponse; properties missing from the JSON
        /// stay null.
        /// </summary>
        private class AadTokenResponse
        {
            [JsonProperty("accessToken")]
            public string AccessToken { get; set; }

            [JsonProperty("aadNonce")]
            public string AadNonce { get; set; }
            
            [JsonProperty("correlationId")]
            public string CorrelationId { get; set; }
        }

        /// <summary>
        /// Chains SetAuthCode onto whatever AAD OAuth handler the browser already holds, so earlier
        /// subscribers keep running, and stores the combined delegate back. It also resets
        /// requestMap and makes this object the one GetInstance returns.
        /// </summary>
        public AADSSOController(ICtxWebBrowser mainView, ICallsToJavascript mainView_comms)
        {
            aadSsoWebView = mainView;
            requestMap = new ConcurrentDictionary<string, IAADSSORequestContext>();
            browserEventHandler = aadSsoWebView.GetAADOAuthHandler();
            browserEventHandler += (sender, e) =>
            {
                SetAuthCode(sender, e);
            };
            aadSsoWebView.SetAADOAuthHandler(browserEventHandler);
            _instance = this;

            callsToJavascript = mainView_comms;
        }

        /// <summary>
        /// Completes the pending context for transactionId with dict. When no context is registered
        /// (already removed after a timeout, or an unknown id) or its task has already run to
        /// completion, the response is only logged, since completing the same TaskCompletionSource
        /// twice throws. Both branches read the correlationId entry of dict for logging.
        /// </summary>
        public void SetAccessTokenResponse(Dictionary<string, string> dict, string transactionId)
        {
            IAADSSORequestContext context;
            requestMap.TryGetValue(transactionId, out context);
            if (context != null && context.GetStatus() != TaskStatus.RanToCompletion)
            {
                context.Response = dict;
                // Setting task result
                context.SetAccessTokenResponse();
                Tracer.AADSSO.Trace($"TransactionID:{dict[aad_correlationId]}. In SetAccessTokenResponse(). Token Task Response set.");
            }
            else
            {
                Tracer.AADSSO.Trace($"TransactionID:{dict[aad_correlationId]}. In SetAccessTokenResponse(). Token Task Response is already set. Hence ignoring this response.");
            }
        }

        /// <summary>
        /// Completes a pending request with a one-entry dictionary holding only the error, which
        /// GetAADAccessToken returns to its caller unchanged. Unknown ids and already completed
        /// requests are left alone.
        /// </summary>
        private void CancelAccessTokenFlow(string transactionId, string error)
        {
            IAADSSORequestContext context;
            requestMap.TryGetValue(transactionId, out context);
            if (context != null)
            {
                if (context.GetStatus() != TaskStatus.RanToCompletion)
                {
                    Dictionary<string, string> response = new Dictionary<string, string>();
                    response[aad_error] = error;
                    context.Response = response;
                    // Setting task result
                    context.SetAccessTokenResponse();
                    Tracer.AADSSO.Trace($"TransactionID:{transactionId}. In CancelAccessTokenFlow(). AAD SSO task cancelled.");
                }
            }
        }

        /// <summary>
        /// The method has no await, so all of it runs on the calling thread and the returned task
        /// is already complete; it blocks for up to AAD_SSO_TIMEOUT while script obtains the token.
        /// </summary>
        public async Task<Dictionary<string, string>> GetAADAccessToken(string transactionId, IICALauncher launcher)
        {
            string err = string.Empty;
            IAADSSORequestContext task = new AADSSORequestContext();
            string deviceId = launcher.GetValueFromICA(ica_AzureDeviceId);
            string resourceAppId = launcher.GetValueFromICA(ica_AzureSSOnResourceAppId);
            string clientId = launcher.GetValueFromICA(ica_AzureSSOnClientId);
            string redirectUrl = launcher.GetValueFromICA(ica_AzureSSOnRedirectUrl);
            string authorizeUrl = launcher.GetValueFromICA(ica_AzureSSOnAuthorizeUrl);

            // All five launch-file values are required; any null or empty one returns an error
            // dictionary before a context is registered or script is called.
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(resourceAppId) ||
                string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectUrl) || string.IsNullOrEmpty(authorizeUrl))
            {
                err = "Missing required ICA attributes for AAD SSO.";
                Tracer.AADSSO.Trace($"TransactionID:{transactionId}. {err} DeviceId: {deviceId}, ResourceAppId: {resourceAppId}, ClientId: {clientId}, RedirectUri: {redirectUrl}, AuthorizeUrl: {authorizeUrl}");
                return new Dictionary<string, string> {
                    [aad_error] = err
                };
            }
            try
            {
                Tracer.AADSSO.Trace($"TransactionID:{transactionId}. Inside GetAADAccessToken()");
                // Kept in the static field so SetAuthCode can resend the same thumbprint with the
                // auth code later in this flow.
                publicKey = GetAADSSOPublicKey();
                // Registered before script is invoked so a fast answer can find its context. With
                // a repeated transaction id TryAdd keeps the earlier entry, this call's task is
                // never completed, and the wait runs the full timeout.
                requestMap.TryAdd(transactionId, task);

                // Shared configuration is overwritten with this launch's values before they are
                // serialized below.
                Dazzle.Config.deviceId = deviceId;
                Dazzle.Config.redirectUri = redirectUrl;
                Dazzle.Config.clientId = clientId;
                Tracer.AADSSO.Trace($"TransactionID:{transactionId}, DeviceID: {Dazzle.Config.deviceId}, RedirectUri: {Dazzle.Config.redirectUri}, ClientID: {Dazzle.Config.clientId}, " +
                    $"resourceAppId: {resourceAppId}, Authority: {authorizeUrl}");

                // The transaction id travels as correlationId and comes back in SetAADResponse or
                // SetAADError to select the context.
                string jsParam = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    [aad_correlationId] = transactionId,
                    [aad_deviceId] = Dazzle.Config.deviceId,
                    [aad_clientId] = Dazzle.Config.clientId,
                    [aad_redirectUri] = Dazzle.Config.redirectUri,
                    [ica_AzureSSOnResourceAppId] = resourceAppId,
                    [ica_AzureSSOnAuthorizeUrl] = authorizeUrl,
                    [aad_cnf] = publicKey
                });
                callsToJavascript.invokeScriptAsync(callToJS_ctxs_async_getAADAccessToken, jsParam);
                Task<Dictionary<string, string>> tokenTask = task.WaitForAccessToken();
                // Blocks up to 30 seconds; false means no answer arrived in time.
                bool taskStatus = tokenTask.Wait(AAD_SSO_TIMEOUT);
                // Removed whatever the outcome, so a late answer finds no context and
                // SetAccessTokenResponse only logs it.
                if (!requestMap.TryRemove(transactionId, out task))
                {
                    Tracer.AADSSO.Trace($"TransactionID:{transactionId}. Failed to remove AAD context from request map.");
                }
                // A completed result holding neither accessToken nor error falls through to the
                // final return with err still empty, giving an error entry of "";
                // ProcessAADSSOTokenResponse turns that into its generic message.
                if (taskStatus)
                {
                    Dictionary<string, string> tokenResult = tokenTask.Result;
                    if (tokenResult != null && tokenResult.ContainsKey(aad_accessToken))
                    {
                        Tracer.AADSSO.Trace($"TransactionID:{transactionId}. AccessToken received");
                        return tokenResult;
                    }
                    if (tokenResult != null && tokenResult.ContainsKey(aad_error))
                    {
                        Tracer.AADSSO.Trace($"TransactionID:{transactionId}. Error while getting the AAD AccessToken");
                        return tokenResult;
                    }
                }
                else
                {
                    err = "Time out error while fetching the AAD access token";
                    Tracer.AADSSO.Trace($"TransactionID:{transactionId}.Get access token task timed out.");
                }
            }
            catch (Exception e)
            {
                // Any exception inside the try, from the CCM lookup or the script call for
                // example, is returned as an error entry and not rethrown.
                err = "Exception in getting Azure AD Access Token. ";
                Tracer.AADSSO.Trace($"TransactionID:{transactionId}.{err}{e}");
            }
            return new Dictionary<string, string> {
                [aad_error] = err
            };
        }

        /// <summary>
        /// Handler for the browser's AAD OAuth event; it forwards the auth code together with the
        /// thumbprint stored by the last GetAADAccessToken call to script. The cast result is read
        /// without a null check, so the event args must be AADSSOAuthCodeEventArgs.
        /// </summary>
        private void SetAuthCode(object sender, EventArgs eventArgs)
        {
            AADSSOAuthCodeEventArgs e = eventArgs as AADSSOAuthCodeEventArgs;
            Tracer.AADSSO.Trace("In SetAuthCode.");
            string jsParam = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                [aad_authcode] = e.authCode,
                [aad_cnf] = publicKey
            });
            callsToJavascript.invokeScriptAsync(callToJS_ctxs_async_setAADData, jsParam);
        }

        /// <summary>
        /// Success callback from script: turns its JSON into a dictionary of accessToken, aadNonce
        /// and correlationId, then completes the request whose id equals the correlationId. JSON
        /// that deserializes to null is logged and dropped.
        /// </summary>
        public void SetAADResponse(string jsonObj)
        {
            AadTokenResponse aadResponse = JsonConvert.DeserializeObject<AadTokenResponse>(jsonObj);

            if(aadResponse == null)
            {
                Tracer.AADSSO.Trace("SetAADResponse : Error in deserializing the AAD token response. Response received : " + jsonObj);
                return;
            }

            string AccessToken = aadResponse.AccessToken;
            string AadNonce = aadResponse.AadNonce;
            string CorrelationId = aadResponse.CorrelationId;

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(aad_accessToken, AccessToken);
            dict.Add($"{aad_Nonce}", AadNonce);
            dict.Add(aad_correlationId, CorrelationId);
            SetAccessTokenResponse(dict, CorrelationId);
        }

        /// <summary>
        /// Failure callback from script. The error and correlationId entries default to empty
        /// strings when absent, and the request matching the correlation id is completed with that
        /// error.
        /// </summary>
        public void SetAADError(string jsonObj)
        {
            string AadTokenError = string.Empty;
            string CorrelationId = string.Empty;
            Dictionary<string, string> dictAadTokenResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonObj);
            if(dictAadTokenResponse == null)
            {
                Tracer.AADSSO.Trace($"TransactionID:{CorrelationId}. SetAADError : Error in deserializing the AAD error response.");
                return;
            }
            if (dictAadTokenResponse.ContainsKey(aad_error))
            {
                AadTokenError = dictAadTokenResponse[aad_error];
            }
            if (dictAadTokenResponse.ContainsKey(aad_correlationId))
            {
                CorrelationId = dictAadTokenResponse[aad_correlationId];
            }
            
            CancelAccessTokenFlow(CorrelationId, AadTokenError);
            Tracer.AADSSO.Trace($"TransactionID:{CorrelationId}. Error in getting Azure AD access token. {AadTokenError}");
        }

        /// <summary>
        /// Returns the thumbprint from the CCM session attributes, or an empty string when it is
        /// absent or the fetch failed.
        /// </summary>
        public string GetAADSSOPublicKey()
        {
            string publicKeyThumbprint = string.Empty;
            Dictionary<string, string> dict = GetCCMAttributes();
            if (dict.ContainsKey(AADPublicKeyJwkThumbprint))
            {
                publicKeyThumbprint = dict[AADPublicKeyJwkThumbprint];
            }
            return publicKeyThumbprint;
        }

        /// <summary>
        /// Reads session attributes for the launch file through the native CCM call, which returns
        /// a count and two native arrays of pointers to ANSI strings, with name and value at the
        /// same index.
        /// </summary>
        private Dictionary<string, string> GetCCMAttributes()
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            int attribCount = 0;
            IntPtr attribKeys = IntPtr.Zero;
            IntPtr attribValues = IntPtr.Zero;

            CCM.GetSessionAttribute(Dazzle.Config.ObrotroICAPath, (int)CCMAttribute.ctxsAttrAADPublicKeyJwkThumbprint, out attribCount, out attribKeys, out attribValues);

            // Nothing is read or freed when the count is zero or either array pointer is null; the
            // result is then an empty dictionary.
            if (attribCount > 0 && (attribKeys != IntPtr.Zero) && (attribValues != IntPtr.Zero))
            {
                try
                {
                    // The pointer arrays are copied into managed arrays first so each string
                    // pointer can be read and then released with FreeCoTaskMem.
                    IntPtr[] attributeKeys = new IntPtr[attribCount];
                    IntPtr[] attributeVals = new IntPtr[attribCount];
                    Marshal.Copy(attribKeys, attributeKeys, 0, attribCount);
                    Marshal.Copy(attribValues, attributeVals, 0, attribCount);

                    for (int i = 0; i < attribCount; i++)
                    {
                        string attribName = Marshal.PtrToStringAnsi(attributeKeys[i]);
                        string attribVal = Marshal.PtrToStringAnsi(attributeVals[i]);
                        // Add throws on a repeated attribute name; the catch below logs it and the
                        // loop stops there, keeping the entries already added.
                        attributes.Add(attribName, attribVal);

                        Marshal.FreeCoTaskMem(attributeKeys[i]);
                        attributeKeys[i] = IntPtr.Zero;
                        Marshal.FreeCoTaskMem(attributeVals[i]);
                        attributeVals[i] = IntPtr.Zero;
                    }
                }
                catch(Exception e)
                {
                    Tracer.AADSSO.Error($"Failed to fetch {AADPublicKeyJwkThumbprint}. {e.Message}");
                    Tracer.AADSSO.AOLogUserActivityError($"{Dazzle.Config.SupportabilityPrefix}{Dazzle.Config.SupportabilityLaunch}" +
                        $" Failed to fetch public key thumbprint for AAD joined resource. AAD SSO won't work. {e.Message}");
                }
                finally
                {
                    // The two outer arrays are released in finally so they are freed even when
                    // reading a string throws.
                    Marshal.FreeCoTaskMem(attribKeys);
                    attribKeys = IntPtr.Zero;
                    Marshal.FreeCoTaskMem(attribValues);
                    attribValues = IntPtr.Zero;
                }
            }
            return attributes;
        }
        /// <summary>
        /// Turns the token result into what the session launch needs and returns true only when a
        /// non-empty access token was obtained. The launch happens before the token is used; its
        /// cookie id keys the CCM handler that later delivers the token or error.
        /// </summary>
        private bool ProcessAADSSOTokenResponse(Task<Dictionary<string, string>> task, bool isIcaFileTobeSaved, IICALauncher launcher, string launchedFrom, string transactionId)
        {
            var  icaLaunchStatus = false;

            Dictionary<string, string> dict = new Dictionary<string, string>();
            // A canceled or faulted task leaves dict empty, so neither key matches and an empty
            // token is passed on.
            if (task.IsCanceled || task.IsFaulted)
            {
                Tracer.Launch.Error(transactionId + ": Failed to get AzureAD access token");
                Tracer.Launch.AOLogUserActivityError($"{Dazzle.Config.SupportabilityPrefix}{Dazzle.Config.SupportabilityLaunch} {transactionId} Failed to get AzureAD access token. AAD SSO won't work.");
            }
            else
            {
                dict = task.Result;
            }
            int cookieId = 0;
            // When the launch file is only saved, no launch happens and the handler is registered
            // under cookie id 0.
            if (!isIcaFileTobeSaved)
            {
                cookieId = launcher.Launch(launchedFrom, transactionId);
            }

            string accessToken = string.Empty;
            string aadNonce = string.Empty;

            if (dict.ContainsKey(AADSSOController.accessToken))
            {
                accessToken = dict[AADSSOController.accessToken];
                if(!string.IsNullOrEmpty(accessToken))
                {
                    icaLaunchStatus = true;
                }
            }
            else if (dict.ContainsKey(AADSSOController.error))
            {
                // The error replaces the token as a JSON string. Example: error "x" with
                // transaction t1 gives {"error":"x Correlation Id : t1"}; an empty error gives the
                // generic fetch message followed by the id.
                string error = string.Empty;
                if (string.IsNullOrEmpty(dict[AADSSOController.error]))
                {
                    error = "Error in fetching AAD access token. Correlation Id : " + transactionId;
                }
                else
                {
                    error = dict[AADSSOController.error] + " Correlation Id : " + transactionId;
                }
                accessToken = string.Format("{{\"{0}\":\"{1}\"}}", AADSSOController.error, error);
            }
            if (dict.ContainsKey(AADSSOController.aadNonce))
            {
                aadNonce = dict[AADSSOController.aadNonce];
            }

            CcmLaunchHandler ccmLaunch = new CcmLaunchHandler();

            // The lambda captures the final accessToken and aadNonce values and passes them with
            // the transaction id when CCM raises the AAD SSO event for this launch.
            ccmLaunch.OnAADSSOEvent += (sender, e) =>
            {
                CCM.HandleAADSSOnEvent(sender, e, transactionId, accessToken, aadNonce);
            };

            CcmLaunchHandler.Add(cookieId, ccmLaunch);

            Dazzle.LaunchUtils.Utils.LaunchUtility.AllowSetForegroundWindowToWfcrun32();

            return icaLaunchStatus;
        }

        /// <summary>
        /// Entry point for a launch: blocks on the token fetch, launches through
        /// ProcessAADSSOTokenResponse and, when a store is given, sends an analytics event
        /// recording whether a non-empty token was obtained.
        /// </summary>
        public void HandleAADSSOLaunch(IICALauncher launcher, string transactionId, bool isIcaFileTobeSaved, string launchedFrom, IProvider store)
        {
            var deviceId = launcher.GetAzureDeviceId();
            Task<Dictionary<string, string>> task = GetAADAccessToken(transactionId, launcher);
            task.Wait();

            bool isAADSSOIcaLaunchSuccessful = ProcessAADSSOTokenResponse(task, isIcaFileTobeSaved, launcher, launchedFrom, transactionId);

            if (store != null)
            {
                //Send analytics event for AAD Access Token Fetch
                var analytics = CtxAnalytics.GetAnalytics();
                // Analytics is marked enabled only when the store reports a non-null analytics
                // URL; the event object is built and sent either way.
                var analyticsEnabled = store.GetAnalyticsStoreURL() != null;
                var sessionLaunchEvent = new SessionLaunchEvent(analytics, store.ConfigURL, store.ServiceRecordId, store.UserName, analyticsEnabled);
                var cwaHelper = new CWAHelper();
                var sessionLaunchEventArgs = new SessionLaunchAnalyticsProperties()
                {
                    TransactionId = transactionId,
                    UserSAMAccountName = store.UserName,
                    CwaVersion = cwaHelper.GetAppVersionForWindows(),
                    WindowsVersion = cwaHelper.GetOSTypeForWindows()
                };
                sessionLaunchEvent.SendAADAccessTokenFetchCasEvent(sessionLaunchEventArgs, isAADSSOIcaLaunchSuccessful);
            }
        }
    }
}
