using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of SetStorePrimaryTokenToClient: the entry to keep in AuthmanLite.
    /// </summary>
    public class SetStorePrimaryTokenPayload
    {
        [JsonProperty(PropertyName = "primaryTokenEntry")]
        public PrimaryToken PrimaryTokenEntry { get; set; }
    }
}
