using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Which cached token the browser asks for: the store's auth domain and reference URI.
    /// </summary>
    public class TokenRequestData
    {
        [JsonProperty(PropertyName = "authDomain")]
        public string Authdomain { get; set; }

        [JsonProperty(PropertyName = "referenceUri")]
        public string ReferenceUri { get; set; }
    }
}
