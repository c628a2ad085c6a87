using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// A signed GACS discovery response as saved for an address, so it can be checked offline.
    /// </summary>
    public class GacsDiscoveryModel
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("rawDiscoveryResponse")]
        public string RawDiscoveryResponse { get; set; }
        
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }
    }

    /// <summary>State of the saved discovery file of a store.</summary>
    public enum GacsDiscoveryStatus
    {
        Valid,
        DiscoveryFileMissing,
        DiscoveryEndPointMissing,
        DiscoveryContentMissing,
        DiscoverySignatureMissing,
        InvalidDiscoverySignature,
        DiscoveryNotValidJson,
        ErrorWhileGettingDiscoveryStatus
    }
}
