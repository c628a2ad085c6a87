using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of SetStoreInfo: a store to add, with its type (cloud or on-premises) and details.
    /// </summary>
    public class SetStoreInfoPayload
    {
        [JsonProperty(PropertyName = "storeType")]
        public int StoreType { get; set; }

        [JsonProperty(PropertyName = "storeInfo")]
        public JObject StoreInfo { get; set; }
    }
}
