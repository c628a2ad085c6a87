/*
 * The JSON key primaryTokenReqData binds to PrimaryTokenReqtData; a request without that key
 * leaves it null.
 */
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of GetCachedPrimaryTokenFromClient.
    /// </summary>
    public class GetCachedPrimaryTokenMessagePayload
    {
        [JsonProperty(PropertyName = "primaryTokenReqData")]
        public TokenRequestData PrimaryTokenReqtData { get; set; }
    }
}
