/*
 * Newtonsoft.Json data models whose JsonProperty attributes map short JSON keys to readable member
 * names. GACSMeta describes one store with storefront, gateway and workspace URLs, a type, a wait
 * flag and a settings endpoint. GacsHybridDiscoveryModel carries a discovery reply: signature, raw
 * response text, address and status code. ValidateCertChainAndPayloadParams pairs a signature with
 * a payload as public fields, which Newtonsoft serialises under the same attribute names.
 */
using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// GACSHybridUtility stores instances of this type as the values in its hybrid stores file.
    /// Each is keyed by its workspace URL, or by its storefront URL when no workspace URL is set.
    /// </summary>
    public class GACSMeta
    {
        [JsonProperty("sfURL")]
        public string StoreFrontURL { get; set; }

        [JsonProperty("gwURL")]
        public string GatewayURL { get; set; }

        [JsonProperty("wsURL")]
        public string WorkspaceURL { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("waitGacs")]
        public bool WaitForGACS { get; set; }

        [JsonProperty("gacsURL")]
        public string GACSSettingsEndpoint { get; set; }
    }

    /// <summary>
    /// Represents the response received from discover the GACS url from maq fqdn.
    /// </summary>
    public class GacsHybridDiscoveryModel
    {
        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("rawDiscoveryResponse")]
        public string RawDiscoveryResponse { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }
    }

    public class ValidateCertChainAndPayloadParams
    {
        [JsonProperty("signature")]
        public string signature;

        [JsonProperty("payload")]
        public string payload;
    }
}
