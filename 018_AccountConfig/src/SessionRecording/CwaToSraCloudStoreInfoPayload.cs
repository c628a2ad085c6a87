using System.Collections.Generic;
using AccountConfigLib;
using Dazzle.BaseClassLibrary.Network;
using Newtonsoft.Json;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Payload for the storeInfo message sent to session recorder application with cloud specific details.
    /// </summary>
    /// <remarks>
    /// The payload contains the cloud endpoints, the service enabled flag and the payload version besides the base store details.
    /// </remarks>
    public class CwaToSraCloudStoreInfoPayload : CwaToSraStoreInfoBasePayload
    {
        /// <summary>
        /// Defaults to "2.0", which marks this payload as the cloud variant of storeInfo unless a
        /// caller overwrites it.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = "2.0";

        /// <summary>
        /// Stays null unless it is assigned. Newtonsoft's default settings then write it as null,
        /// not as an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "srCloudEndpoints")]
        public List<SrCloudEndpoint> SrCloudEndpoints { get; set; }

        /// <summary>
        /// Sets / gets the SR feature flag
        /// </summary>
        [JsonProperty(PropertyName = "serviceEnabled")]
        public bool ServiceEnabled { get; set; }
    }
}
