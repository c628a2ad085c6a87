/*
 * Binds each endpoint string to the camelCase JSON key the browser reads, and StoreConfigData
 * nests it under endpointsInfo. Every property is a plain string, so a key missing from the JSON
 * leaves it null.
 */
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A store's service endpoints, as the browser's store configuration lists them.
    /// </summary>
    public class EndpointsInfo
    {
        [JsonProperty(PropertyName = "tokenService")]
        public string TokenService { get; set; }

        [JsonProperty(PropertyName = "trampolineService")]
        public string TrampolineService { get; set; }

        [JsonProperty(PropertyName = "tokenValidationService")]
        public string TokenValidationService { get; set; }

        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }

        [JsonProperty(PropertyName = "cookiesUrl")]
        public string CookiesUrl { get; set; }

        /// <summary>
        /// Unlike the other members, this holds a ticket rather than an endpoint address.
        /// </summary>
        [JsonProperty(PropertyName = "casTicket")]
        public string CasTicket { get; set; }
    }
}
