using AccountConfig;
using AccountConfigLib;
using BrowserLauncher.WorkspaceBrowser;
using Lanrora.Launcher.WorkspaceBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.BrowserLauncher
{
    /// <summary>
    /// The browser helper as the message handler calls it: CtxBrowserHelper, plus the checks the
    /// browser asks for, answered by the account configuration's common checks (the same ones the
    /// account page asks for). It lives above the account configuration, which itself calls
    /// CtxBrowserHelper.
    /// </summary>
    public class GalretiaBrowserHelper : CtxBrowserHelper
    {
        protected GalretiaBrowserHelper()
        {
        }

        /// <summary>
        /// ValidateConfigSettings: payload is the configuration ({type, storeUrls, address}).
        /// </summary>
        public static void SendValidateConfigSettingsResponse(string message)
        {
            var request = JsonConvert.DeserializeObject<BrowserRequestMessage<JObject>>(message);
            Reply(request.requestId, AccountConfigCommon.ValidateConfigSettings(request.payload?.ToString(Formatting.None)));
        }

        /// <summary>
        /// ValidatePublicCertChain: payload is the certificate (base64 DER or PEM).
        /// </summary>
        public static void SendValidatePublicCertChainResponse(string message)
        {
            var request = JsonConvert.DeserializeObject<BrowserRequestMessage<string>>(message);
            Reply(request.requestId, AccountConfigCommon.ValidateCertChain(request.payload));
        }

        /// <summary>
        /// ValidateCertChainAndPayload: payload is the signed document ({signature, payload}).
        /// </summary>
        public static void SendValidateCertChainAndPayloadResponse(string message)
        {
            var request = JsonConvert.DeserializeObject<BrowserRequestMessage<JObject>>(message);
            Reply(request.requestId, AccountConfigCommon.ValidateCertChainAndPayload(request.payload?.ToString(Formatting.None)));
        }

        private static void Reply(string requestId, AccountConfigCallbackResponse response)
        {
            object payload = response.payload;
            SendResponseMessage(MessageToBrowser.GenericResponse, response.status == ResponseStatusEnum.Success, requestId, "", payload == null ? null : JToken.FromObject(payload));
        }
    }
}
