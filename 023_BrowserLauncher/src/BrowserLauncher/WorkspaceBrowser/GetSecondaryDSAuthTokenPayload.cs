using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetSecondaryDSAuthToken: the store whose secondary token the browser needs.
    /// </summary>
    public class GetSecondaryDSAuthTokenPayload
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreURL { get; set; }
    }
}
