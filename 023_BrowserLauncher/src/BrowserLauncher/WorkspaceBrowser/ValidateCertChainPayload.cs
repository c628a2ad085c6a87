using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of ValidatePublicCertChain, ValidateConfigSettings and ValidateCertChainAndPayload: the signing certificate chain (base64 DER, leaf first) and, where one is signed, the payload and its base64 signature.
    /// </summary>
    public class ValidateCertChainPayload
    {
        [JsonProperty(PropertyName = "certChain")]
        public List<string> CertChain { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public string Payload { get; set; }

        [JsonProperty(PropertyName = "signature")]
        public string Signature { get; set; }
    }
}
