using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// The request that stores an OIDC token entry in AuthmanLite.
    /// </summary>
    public class OIDCAMLToken
    {
        [JsonProperty(PropertyName = "oidcTokensEntry")]
        public OIDCToken OidcTokensEntry { get; set; }

        [JsonProperty(PropertyName = "encryptTokens")]
        public bool EncryptTokens { get; set; }
    }
}
