using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of SaveFile: a file the browser hands over to be saved, its content in base64.
    /// </summary>
    public class SaveFileRequestPayload
    {
        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }
    }
}
