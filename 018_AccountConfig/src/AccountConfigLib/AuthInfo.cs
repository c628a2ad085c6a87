using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Network;
using Newtonsoft.Json;

namespace AccountConfigLib
{
    /// <summary>What session recording needs of an on-prem store: token, gateway cookie, reachability.</summary>
    public class AuthInfoOnPrem
    {
        public string SecondaryToken { get; set; }
        public string NgsCookie { get; set; }
        public string GatewayUrl { get; set; }
        public StoreReachabilityMode NetworkType { get; set; }
        public bool ServiceEnabled { get; set; }
    }

    /// <summary>What session recording needs of a cloud store: token and the customer's endpoints.</summary>
    public class AuthInfoCloud
    {
        public string SecondaryToken { get; set; }
        public List<SrCloudEndpoint> CustomerEndpoints { get; set; } = new List<SrCloudEndpoint>();
        public bool ServiceEnabled { get; set; }
    }

    public class SrCloudEndpoint
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class SrCloudEndpointResponse
    {
        [JsonProperty("customerEndpoints")]
        public List<SrCloudEndpoint> CustomerEndpoints { get; set; }
    }

    public class SrCloudCallHomeResponse
    {
        [JsonProperty("properties")]
        public SrCloudCallHomeProperties Properties { get; set; }
    }

    public class SrCloudCallHomeProperties
    {
        [JsonProperty("endpointRecordingEnabled")]
        public bool EndpointRecordingEnabled { get; set; }
    }

    /// <summary>Whether a store may sit next to other stores (multiple) or only alone (single).</summary>
    public enum GacsStoreAllowTypeEnum
    {
        single,
        multiple
    }
}
