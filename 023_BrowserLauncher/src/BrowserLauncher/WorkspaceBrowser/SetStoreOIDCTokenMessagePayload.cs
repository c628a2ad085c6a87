using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of SetStoreOIDCTokenToClient: the entry to keep in AuthmanLite.
    /// </summary>
    public class SetStoreOIDCTokenMessagePayload
    {
        [JsonProperty(PropertyName = "oidcTokensEntry")]
        public OIDCToken OIDCTokensEntry { get; set; }
    }
}
