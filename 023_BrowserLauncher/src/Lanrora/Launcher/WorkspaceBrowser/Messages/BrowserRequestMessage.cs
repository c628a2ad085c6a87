using Newtonsoft.Json;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// A browser message that expects a reply: the reply carries requestId as its correlationId.
    /// </summary>
    public class BrowserRequestMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "requestId")]
        public string requestId { get; set; }
    }

    /// <summary>
    /// A browser request with a payload.
    /// </summary>
    public class BrowserRequestMessage<T> : BrowserRequestMessage
    {
        [JsonProperty(PropertyName = "payload")]
        public T payload { get; set; }
    }
}
