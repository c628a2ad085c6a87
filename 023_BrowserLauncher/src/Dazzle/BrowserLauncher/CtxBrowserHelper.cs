using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AuthmanLite;
using BrowserLauncher.WorkspaceBrowser;
using BrowserLauncherHelper;
using Dazzle.BaseClassLibrary.Network;
using Dazzle.Logger;
using Dazzle.Model;
using Lanrora.Launcher.WorkspaceBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.BrowserLauncher
{
    /// <summary>
    /// The program's side of the Enterprise Browser: sends the program's messages and replies
    /// over the channel, answers the browser's requests that need no store state of the handler
    /// (store data, cookies, certificate checks, files), and runs the version handshake.
    /// </summary>
    public class CtxBrowserHelper
    {
        protected CtxBrowserHelper()
        {
        }

        /// <summary>
        /// The channel the browser is connected to; set by the program's start.
        /// </summary>
        public static WebSocketServer Channel { get; set; }

        /// <summary>
        /// The program's stores; set by the program's start.
        /// </summary>
        public static IGlobalState State { get; set; }

        /// <summary>
        /// Whether an account addition ({"storeUrl": ...}) may go on: not when the program already
        /// has a store at that address.
        /// </summary>
        public static bool CanAccountAdditionProceed(string paramsJson)
        {
            string storeUrl = (string)JObject.Parse(paramsJson)["storeUrl"];
            bool exists = State?.Providers?.Any(p => string.Equals(p.ConfigURL?.TrimEnd('/'), storeUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)) ?? false;
            return !exists;
        }

        /// <summary>
        /// Sends a message object as JSON, or a string as it is.
        /// </summary>
        public static void Send(object message)
        {
            string json = message as string ?? JsonConvert.SerializeObject(message);
            if (Channel == null)
            {
                Tracer.CEB.Error("No browser channel to send {0}", json);
                return;
            }

            Channel.Send(json);
        }

        /// <summary>
        /// Sends a reply whose errorInfo carries the outcome: success, or failure with errorMessage.
        /// </summary>
        public static void SendResponseMessage<T>(MessageToBrowser id, bool result, string requestId, string errorMessage, T payload = default(T))
        {
            var response = new ClientResponseMessage<T>(id)
            {
                correlationId = requestId,
                payload = payload,
                errorInfo = result
                    ? new ResponseErrorInfo(0, "", 0, Severity.Info)
                    : new ResponseErrorInfo(1, errorMessage, 0, Severity.Error)
            };
            Send(response);
        }

        public static void SendNGSCookie(string cookie, string requestId)
        {
            Send(new SendNGSCookieMessage { NGSCookie = cookie, CorrelationId = requestId });
        }

        public static void SendSecondaryDSAuthToken(string token, string requestId)
        {
            Send(new SendSecondaryDSAuthTokenMessage { secondaryDSAuthToken = token, CorrelationId = requestId });
        }

        /// <summary>
        /// Sends a cached token entry (JSON; empty or null when none is cached) under the given reply id.
        /// </summary>
        public static void SendToken(MessageToBrowser id, string tokenEntry, string errorMessage)
        {
            JObject entry = string.IsNullOrEmpty(tokenEntry) ? null : JToken.Parse(tokenEntry) as JObject;
            SendResponseMessage(id, entry != null, null, string.IsNullOrWhiteSpace(errorMessage) ? "No cached token" : errorMessage, entry);
        }

        public static void SendStoreReachabilityStatus(StoreReachabilityMode reachabilityMode, string requestId)
        {
            Send(new SetReachabilityMessage { ReachabilityMode = (StoreReachability)reachabilityMode, CorrelationId = requestId });
        }

        public static void SendAppPRunningStatus(bool running, string requestId)
        {
            Send(new AppPRunningStatusMessage { AppPRunning = running, CorrelationId = requestId });
        }

        /// <summary>
        /// Callback of the add-store flow: response is the flow's JSON outcome.
        /// </summary>
        public static void SendSetStoreInfoCallbackResponse(string requestId, string response)
        {
            SendResponseMessage(MessageToBrowser.GenericResponse, true, requestId, "", ParseOrNull(response));
        }

        /// <summary>
        /// Callback of GetAccounts: accounts is the account list as JSON.
        /// </summary>
        public static void SendGetAccountsResponse(string requestId, string accounts)
        {
            SendResponseMessage(MessageToBrowser.GenericResponse, true, requestId, "", ParseOrNull(accounts));
        }

        private static JToken ParseOrNull(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : JToken.Parse(json);
            }
            catch (JsonReaderException)
            {
                return new JValue(json);
            }
        }

        /// <summary>
        /// Every store's sign-in configuration, by store URL, from the stores' own properties.
        /// </summary>
        public static Dictionary<string, StoreConfigurationModel> GetStoreConfigData()
        {
            var configs = new Dictionary<string, StoreConfigurationModel>(StringComparer.OrdinalIgnoreCase);
            foreach (IProvider provider in State?.Providers ?? Enumerable.Empty<IProvider>())
            {
                if (string.IsNullOrEmpty(provider.ConfigURL))
                {
                    continue;
                }

                bool.TryParse(provider.GetProperty(Config.propertyPromptLoginEnabled), out bool promptLogin);
                configs[provider.ConfigURL] = new StoreConfigurationModel
                {
                    oidcConfiguration = provider.GetProperty(Config.propertyOidcConfiguration),
                    authDomain = provider.GetProperty(Config.propertyAuthDomain),
                    acrValues = provider.GetProperty(Config.propertyAcrValues),
                    promptLoginEnabled = promptLogin
                };
            }

            return configs;
        }

        /// <summary>
        /// NGS cookie of a cloud store: from the NGS endpoint of the store's customer under its
        /// authentication domain.
        /// </summary>
        public static string GetNgsCookieFromEndPoints(IProvider provider, bool allowCredUi, string authDomain, string customerId, bool isSilentLogin)
        {
            string scheme = provider.GetStoreURL()?.Scheme ?? Uri.UriSchemeHttps;
            string ngsEndPointUrl = NgsEndPoint(scheme + "://" + authDomain + "/" + Uri.EscapeDataString(customerId));
            Tracer.CEB.Trace("Fetching NGS cookie of {0} from {1}", provider.ConfigURL, ngsEndPointUrl);
            return provider.GetNgsCookieFromEndPoints(allowCredUi, ngsEndPointUrl, isSilentLogin, provider.ConfigURL);
        }

        /// <summary>
        /// NGS cookie of an on-premises store: from the NGS endpoint under its default logon point
        /// (gateway), else under the store's cookies URL.
        /// </summary>
        public static string GetNGSCookieForOnPremStore(string logonPoint, IProvider provider)
        {
            string ngsEndPointUrl = NgsEndPoint(string.IsNullOrEmpty(logonPoint) ? provider.GetCookiesUrl() : logonPoint);
            Tracer.CEB.Trace("Fetching NGS cookie of {0} from {1}", provider.ConfigURL, ngsEndPointUrl);
            return provider.GetNgsCookieFromEndPoints(true, ngsEndPointUrl, false, provider.ConfigURL);
        }

        private static string NgsEndPoint(string baseUrl)
        {
            return baseUrl.TrimEnd('/') + "/ngs/cookie";
        }

        public static StoreReachabilityMode GetReachabilityStatusForStore(string storeUrl)
        {
            return NetworkLocationHandler.GetStoreReachabilityMode(storeUrl);
        }

        [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
        private static extern bool NativeAllowSetForegroundWindow(int processId);

        /// <summary>
        /// Lets the process bring its window to the front; there is no such rule off Windows.
        /// </summary>
        public static bool AllowSetForegroundWindow(int processId)
        {
            return Environment.OSVersion.Platform != PlatformID.Win32NT || NativeAllowSetForegroundWindow(processId);
        }

        /// <summary>
        /// SaveFile: writes the file the browser hands over into the user's download folder.
        /// </summary>
        public static void HandleSaveFileRequest(string message)
        {
            var request = JsonConvert.DeserializeObject<BrowserRequestMessage<SaveFileRequestPayload>>(message);
            string error = null;
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, Path.GetFileName(request.payload.FileName));
                File.WriteAllBytes(path, Convert.FromBase64String(request.payload.Content ?? string.Empty));
                Tracer.CEB.Trace("Saved file from browser to {0}", path);
            }
            catch (Exception ex)
            {
                Tracer.CEB.Error(ex, "Saving file from browser failed");
                error = ex.Message;
            }

            SendResponseMessage<JObject>(MessageToBrowser.GenericResponse, error == null, request.requestId, error);
        }

        /// <summary>
        /// Opens the version handshake with a newly connected browser.
        /// </summary>
        public static void StartHandshake()
        {
            Send(new ClientHelloRequestMessage { Version = new ComponentVersion(LauncherVersion.MajorVersion, LauncherVersion.MinorVersion, LauncherVersion.PatchVersion) });
        }

        /// <summary>
        /// The browser's hello: a browser of another major version is told to exit, otherwise it
        /// is asked for its pre-init data. The pre-init data: the browser gets the current store's
        /// start data, with the identity providers' cookies of the program's web view.
        /// </summary>
        public static void HandleHandshake(MessageFromBrowser id, string message, Func<HashSet<string>, SSOIdentityProvidersCookies> getIdpCookies)
        {
            if (id == MessageFromBrowser.BrowserHelloResponse)
            {
                ComponentVersion version = JsonConvert.DeserializeObject<BrowserHelloResponseMessage>(message).Version;
                Tracer.CEB.Trace("Browser version {0}.{1}.{2}", version?.MajorVersion, version?.MinorVersion, version?.PatchVersion);
                if (version == null || version.MajorVersion != LauncherVersion.MajorVersion)
                {
                    Send(new ExitMessage { Reason = "Unsupported browser version" });
                }
                else
                {
                    Send(new GetPreInitDataFromBrowserMessage());
                }

                return;
            }

            var preInit = JsonConvert.DeserializeObject<PreInitDataFromBrowserMessage>(message);
            Tracer.CEB.Trace("Browser holds policies: {0}", string.Join(", ", (preInit.AppConfigPolicyNames ?? new List<PolicyMetaData>()).Select(p => p.Name)));
            IProvider provider = State?.CurrentProvider;
            var domains = new HashSet<string>(Config.IdentityProvidersToSync, StringComparer.OrdinalIgnoreCase);
            var initialize = new InitializeMessage
            {
                identityProvidersCookies = getIdpCookies(domains),
                IdentityProvidersToSync = domains.ToList(),
                Username = provider?.UserName,
                StoreUrl = provider?.ConfigURL,
                ServiceRecordId = provider?.ServiceRecordId,
                CustomerId = provider?.GetProperty(Config.propertyCustomerId),
                IsCloudAccount = provider?.IsCloudAccount() == true,
                LaunchMode = LaunchModeType.NonSeamless,
                TransactionId = Guid.NewGuid().ToString(),
                ReachabilityMode = provider?.ConfigURL == null ? StoreReachability.Unknown : (StoreReachability)GetReachabilityStatusForStore(provider.ConfigURL)
            };
            Send(initialize);
        }
    }
}
