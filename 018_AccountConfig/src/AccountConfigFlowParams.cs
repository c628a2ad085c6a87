/*
 * Plain data shapes for the JSON that moves between the page and the account flows. Newtonsoft
 * fills them from the page's text and writes the replies back. Where a member carries
 * JsonProperty, the JSON key is fixed to that name. Members without it are matched by their
 * declared names, and Newtonsoft falls back to a case-insensitive match when reading. The two
 * enums encode what a legacy-store request configures.
 */
using System.Collections.Generic;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    // Parameters the page passes to the account flows (JSON), and the replies it gets back.

    /// <summary>startCloudStoreFlow: a cloud store found by discovery.</summary>
    public class StartCloudStoreFlowParams
    {
        /// <summary>
        /// Every value must be a JSON string; a nested object as a value makes deserialization
        /// throw.
        /// </summary>
        [JsonProperty("endpointsInfo")]
        public IDictionary<string, string> EndpointsInfo { get; set; }

        [JsonProperty("parsedAccountsXML")]
        public IDictionary<string, string> ParsedAccountsXML { get; set; }

        [JsonProperty("rawAccountsXML")]
        public string RawAccountsXML { get; set; }

        /// <summary>
        /// JToken keeps idpClientConfig as raw JSON of any shape, unchecked here.
        /// </summary>
        [JsonProperty("idpClientConfig")]
        public JToken IdpClientConfig { get; set; }

        [JsonProperty("digest")]
        public string Digest { get; set; }

        [JsonProperty("userInput")]
        public string UserInput { get; set; }

        [JsonProperty("gacsDiscoveryInfo")]
        public GacsDiscoveryModel GacsDiscoveryInfo { get; set; }

        [JsonProperty("gacsSettingsEndpoints")]
        public GacsSettingsEndPoints GacsSettingsEndpoints { get; set; }

        /// <summary>
        /// These properties use lowercase member names, while StartLegacyStoreFlowParams uses
        /// Pascal case; the JSON keys are identical in both, so the page sends the same field
        /// names.
        /// </summary>
        [JsonProperty("configuredByAdmin")]
        public string configuredByAdmin { get; set; }

        [JsonProperty("gacsStoreAllowType")]
        public string gacsStoreAllowType { get; set; }

        /// <summary>
        /// Nullable, so an absent or null key (null) can be told apart from an explicit false.
        /// </summary>
        [JsonProperty("allowCredUi")]
        public bool? AllowCredUi { get; set; }
    }

    /// <summary>startLegacyStoreFlow: an address the receiver configures.</summary>
    public class StartLegacyStoreFlowParams
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Not nullable: an absent key reads as false.
        /// </summary>
        [JsonProperty("isStoreFront")]
        public bool IsStoreFront { get; set; }

        [JsonProperty("gacsDiscoveryInfo")]
        public GacsDiscoveryModel GacsDiscoveryInfo { get; set; }

        [JsonProperty("gacsSettingsEndpoints")]
        public GacsSettingsEndPoints GacsSettingsEndpoints { get; set; }

        [JsonProperty("gacsStoreAllowType")]
        public string GacsStoreAllowType { get; set; }

        [JsonProperty("configuredByAdmin")]
        public string ConfiguredByAdmin { get; set; }
    }

    /// <summary>addSelectedAccount: the account the user picked of those the receiver found.</summary>
    public class AddSelectedStoreParams
    {
        /// <summary>
        /// No JsonProperty here, so on write the JSON key is the field name exactly as declared.
        /// </summary>
        public string ctxAccountId;
        public GacsSettingsEndPoints gacsSettingsEndPoints;
        public string gacsStoreAllowType;

        [JsonProperty("gacsDiscoveryInfo")]
        public GacsDiscoveryModel GacsDiscoveryInfo;
    }

    /// <summary>fetchGACSSettingsV2: fetch a store's public settings before sign-in.</summary>
    public class FetchGACSSettingsV2Params
    {
        public string storeUrl;
        public GacsSettingsEndPoints gacsSettingsEndpoints;
        public bool isStorefront;
        public bool isPrivate;
    }

    public class GetEmailDiscoveredUrlUsingDNSandDHCPReqObj
    {
        public string address;
    }

    /// <summary>The page's reply to performGACSDiscovery: status 0 and the result, or an error in the payload.</summary>
    public class OnPerformGACSDiscoveryCompleteResponse
    {
        public int status;
        public AccountConfigLib.PerformGACSDiscoveryResponse payload;
    }

    public class OnGetNetworkLocationCompleteResponse
    {
        public int status;
        public AccountConfigLib.GetNetworkLocationResponse payload;
    }

    /// <summary>A GACS hybrid store: its store URL, gateway and type.</summary>
    public class GACSHybridStoreInfoModel
    {
        public string StoreURL;
        public string GatewayURL;
        public string Type;
    }

    public class GetAllGACSHybridStoresInfoPayload
    {
        public List<GACSHybridStoreInfoModel> stores;
    }

    /// <summary>The reply to getAppConfigDiscoveryDocument: the stores a GACS discovery document names.</summary>
    public class GetAppConfigDiscoveryDocumentCallbackPayload
    {
        /// <summary>
        /// A boolean, unlike the integer status in the other reply types.
        /// </summary>
        public bool status;
        public GacsClientHandle gacsClientHandle;
        public List<ServiceUrl> storeUrls;
        public List<AllowedWebStoreUrl> allowedWebStores;
        public PreferredURL preferredUrl;
        public string storeAdditionAllowType;
        public bool isGACSConfiguredForWorkspace;
    }

    public class GacsClientHandle
    {
        public string id;
        public string type;
    }

    public class ServiceUrl
    {
        public string url;
        public string type;
        public bool isSelected;
        public string settingsAvailability;
        public string gacsStoreAllowType;
    }

    public class AllowedWebStoreUrl
    {
        public string url;
        public string type;
    }

    public class PreferredURL
    {
        public string url;
        public string type;
    }

    /// <summary>Which address flavour the receiver is asked to configure (ORed with LegacyStoreFlags).</summary>
    public enum ConfigType
    {
        /// <summary>
        /// ConfigType values fit in the low byte, so ORing one with LegacyStoreFlags keeps both
        /// readable. For example, Email (3) | LEGACYSTORE_FLAGS_SKIPFOCUSSETTING (0x100) gives
        /// 0x103; masking with 0xFF gives back 3, and testing 0x100 gives back the flag.
        /// </summary>
        StoreURL = 0,
        URL = 1,
        StoreURLWithoutCertValidation = 2,
        Email = 3
    }

    /// <summary>
    /// Flags makes ToString of a combined value list the names of its set flags.
    /// </summary>
    [System.Flags]
    public enum LegacyStoreFlags
    {
        LEGACYSTORE_FLAGS_NONE = 0,
        LEGACYSTORE_FLAGS_SKIPFOCUSSETTING = 0x100
    }
}
