using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of LaunchResourceRequestMessage: the launch parameters of the web UI and its callback.
    /// </summary>
    public class LaunchResourceRequestMessage
    {
        [JsonProperty(PropertyName = "callbackId")]
        public string CallbackId { get; set; }

        [JsonProperty(PropertyName = "wsuiJsonParams")]
        public string WsuiJsonParams { get; set; }
    }
}
