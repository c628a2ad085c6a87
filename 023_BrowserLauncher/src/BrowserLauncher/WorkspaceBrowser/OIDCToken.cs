using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A store's OIDC token entry as AuthmanLite keeps it: access and refresh token for the
    /// store's reference URI; any other fields of the entry pass through unchanged.
    /// </summary>
    public class OIDCToken
    {
        [JsonProperty(PropertyName = "referenceUri")]
        public string ReferenceUri { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherFields { get; set; }
    }
}
