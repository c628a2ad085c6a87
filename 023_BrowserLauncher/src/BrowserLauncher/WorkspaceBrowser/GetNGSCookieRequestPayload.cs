using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetNGSCookieFromClient: the store whose NGS cookie the browser needs.
    /// </summary>
    public class GetNGSCookieRequestPayload
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }
    }
}
