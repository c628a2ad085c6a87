using BrowserLauncher.WorkspaceBrowser;
using Newtonsoft.Json;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// The program's reply to a browser request: correlationId is the request's requestId, and
    /// errorInfo tells whether the request succeeded.
    /// </summary>
    public class ClientResponseMessage<T>
    {
        [JsonProperty(PropertyName = "id")]
        public MessageToBrowser id { get; set; }

        [JsonProperty(PropertyName = "correlationId")]
        public string correlationId { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public T payload { get; set; }

        [JsonProperty(PropertyName = "errorInfo")]
        public ResponseErrorInfo errorInfo { get; set; }

        public ClientResponseMessage(MessageToBrowser id)
        {
            this.id = id;
        }
    }
}
