using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// A settings request for ConfigUtils.FetchAppConfigV2Settings: the endpoints, the store, whether
    /// the call is authenticated, and the headers to send.
    /// </summary>
    public class StoreInformation
    {
        public string PublicGACSEndpoint { get; set; }
        public string PrivateGACSEndpoint { get; set; }
        public string StoreId { get; set; }
        public string ConfigUrl { get; set; }
        public bool AuthCall { get; set; }
        public GacsHeaders GacsHeaders { get; set; }
    }

    /// <summary>Headers of a settings request, serialized under their HTTP names.</summary>
    public class GacsHeaders
    {
        [JsonProperty("Obrotro-AuthDomain")]
        public string ObrotroAuthdomain { get; set; }

        [JsonProperty("Obrotro-Client-Url")]
        public string ObrotroClientUrl { get; set; }

        [JsonProperty("Obrotro-Client-DeviceId")]
        public string ObrotroClientDeviceId { get; set; }

        [JsonProperty("Obrotro-TransactionId")]
        public string ObrotroTransactionId { get; set; }

        [JsonProperty("Obrotro-Client-InstallMetadata")]
        public string ObrotroClientInstallMetadata { get; set; }

        [JsonProperty("Authorization")]
        public string Authorization { get; set; }
    }

    /// <summary>The client address a settings request is for (only the set field is sent).</summary>
    public class ClientUrl
    {
        public string storefrontURL { get; set; }
        public string gatewayURL { get; set; }
        public string workspaceURL { get; set; }
        public string webstoreURL { get; set; }
    }
}
