using Dazzle.BaseClassLibrary.Network;
using Newtonsoft.Json;
using AccountConfigLib;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Payload for the storeInfo message sent to session recorder application.
    /// </summary>
    /// <remarks>
    /// The payload contains the store gateway url, the ngsCookie, the customerId(storename) and the account type mainly.
    /// </remarks>
    public class CwaToSraStoreInfoPayload : CwaToSraStoreInfoBasePayload
    {
        /// <summary>
        /// Sets / gets the gateway url.
        /// </summary>
        [JsonProperty(PropertyName = "gatewayUrl")]
        public string GatewayUrl { get; set; }

        /// <summary>
        /// Sets / gets the NGS cookie.
        /// </summary>
        [JsonProperty(PropertyName = "ngsCookie")]
        public string NgsCookie { get; set; }

        /// <summary>
        /// Sets / gets the store reachability mode.
        /// </summary>
        [JsonProperty(PropertyName = "networkType")]
        public StoreReachabilityMode ReachabilityMode { get; set; }

        /// <summary>
        /// Session recording policy endpoint, serialized as "srpolicyEndpoint".
        /// </summary>
        [JsonProperty(PropertyName = "srpolicyEndpoint")]
        public string SrPolicyUrl { get; set; }

        /// <summary>
        /// Session recording server endpoint, serialized as "srserverEndpoint". Both properties
        /// stay null unless they are set.
        /// </summary>
        [JsonProperty(PropertyName = "srserverEndpoint")]
        public string SrServerUrl { get; set; }
    }
}
