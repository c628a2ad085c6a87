using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetFileUriRequestMessage: the resource icon whose file the browser needs.
    /// </summary>
    public class GetFileUriRequestMessage
    {
        [JsonProperty(PropertyName = "iconId")]
        public string IconId { get; set; }
    }
}
