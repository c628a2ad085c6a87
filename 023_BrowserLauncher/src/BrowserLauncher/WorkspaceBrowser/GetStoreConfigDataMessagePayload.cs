using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetStoreConfigDataFromClient: one store, or empty for every store.
    /// </summary>
    public class GetStoreConfigDataMessagePayload
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreURL { get; set; }
    }
}
