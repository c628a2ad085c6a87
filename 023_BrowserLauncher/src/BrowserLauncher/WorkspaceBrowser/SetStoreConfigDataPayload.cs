using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of the SetStoreConfigDataToBrowser reply: the active store and one configuration per store.
    /// </summary>
    public class SetStoreConfigDataPayload
    {
        [JsonProperty(PropertyName = "activeStore")]
        public string ActiveStore { get; set; }

        [JsonProperty(PropertyName = "stores")]
        public List<Dictionary<string, StoreConfigData>> Stores { get; set; }
    }
}
