using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A store's primary token entry as AuthmanLite keeps it: the token for the store's reference
    /// URI; any other fields of the entry pass through unchanged.
    /// </summary>
    public class PrimaryToken
    {
        [JsonProperty(PropertyName = "referenceUri")]
        public string ReferenceUri { get; set; }

        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherFields { get; set; }
    }
}
