using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// The request that stores a primary token entry in AuthmanLite.
    /// </summary>
    public class PrimaryAMLToken
    {
        [JsonProperty(PropertyName = "primaryTokensEntry")]
        public PrimaryToken primaryTokensEntry { get; set; }

        [JsonProperty(PropertyName = "encryptTokens")]
        public bool EncryptTokens { get; set; }
    }
}
