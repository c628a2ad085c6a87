/*
 * Binds the oidcTokenReqData key to TokenRequestData; a request without that key leaves
 * OidcTokenReqData null.
 */
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetCachedOIDCTokenFromClient.
    /// </summary>
    public class GetCachedOIDCTokenMessagePayload
    {
        [JsonProperty(PropertyName = "oidcTokenReqData")]
        public TokenRequestData OidcTokenReqData { get; set; }
    }
}
