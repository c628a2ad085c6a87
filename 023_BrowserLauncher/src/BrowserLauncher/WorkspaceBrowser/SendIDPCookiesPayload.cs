using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of SendIDPCookiesToClient: the identity provider's domain and its cookies.
    /// </summary>
    public class SendIDPCookiesPayload
    {
        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "cookies")]
        public List<SerializableCookie> Cookies { get; set; }
    }
}
