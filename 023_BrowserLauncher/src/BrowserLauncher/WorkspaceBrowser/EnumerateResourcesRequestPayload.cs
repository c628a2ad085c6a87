/*
 * Binds the preferCached key; a request without that key leaves PreferCached false.
 */
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of ResourceEnumerationRequestMessage.
    /// </summary>
    public class EnumerateResourcesRequestPayload
    {
        [JsonProperty(PropertyName = "preferCached")]
        public bool PreferCached { get; set; }
    }
}
