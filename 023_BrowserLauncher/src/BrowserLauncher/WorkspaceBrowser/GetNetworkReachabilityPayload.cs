using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetNetworkReachability: the store whose reachability the browser needs.
    /// </summary>
    public class GetNetworkReachabilityPayload
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreURL { get; set; }
    }
}
