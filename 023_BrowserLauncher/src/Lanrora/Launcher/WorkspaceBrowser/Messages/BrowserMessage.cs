using BrowserLauncher.WorkspaceBrowser;
using Newtonsoft.Json;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// A message the Enterprise Browser sends to the program, as JSON: its id tells which one it is.
    /// </summary>
    public class BrowserMessage
    {
        [JsonProperty(PropertyName = "id")]
        public MessageFromBrowser Id { get; set; }
    }
}
