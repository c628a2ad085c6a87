using Newtonsoft.Json;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// A browser request about one store, named by its URL.
    /// </summary>
    public class BrowserRequestStoreMessage : BrowserRequestMessage
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreURL { get; set; }
    }

    /// <summary>
    /// A browser request about one store, with a payload.
    /// </summary>
    public class BrowserRequestStoreMessage<T> : BrowserRequestStoreMessage
    {
        [JsonProperty(PropertyName = "payload")]
        public T payload { get; set; }
    }
}
