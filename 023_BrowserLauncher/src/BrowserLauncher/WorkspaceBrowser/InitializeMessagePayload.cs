/*
 * Maps to and from a JSON object through Newtonsoft.Json, with each property's JsonProperty
 * attribute fixing its camelCase key, so the JSON keys, not the C# property names, must match what
 * the other side sends or expects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    public class InitializeMessagePayload
    {
        [JsonProperty(PropertyName = "storeConfig")]
        public StoreConfig storeConfig { get; set; }

        [JsonProperty(PropertyName = "proxyConfigAvailable")]
        public bool ProxyConfigAvailable { get; set; }

        /// <summary>
        /// The key basicProxyAuthConfig swaps word order against the property name
        /// BasicAuthProxyConfig, so renaming the property leaves the JSON unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "basicProxyAuthConfig")]
        public BasicProxyAuthConfig BasicAuthProxyConfig { get; set; }

        [JsonProperty(PropertyName = "componentState")]
        public ComponentState componentState { get; set; }

        [JsonProperty(PropertyName = "featureFlags")]
        public FeatureFlags featureFlags { get; set; }

        [JsonProperty(PropertyName = "launchMode")]
        public LaunchModeType LaunchMode { get; set; }

        [JsonProperty(PropertyName = "transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty(PropertyName = "identityProvidersData")]
        public IdentityProvidersData identityProvidersData { get; set; }

        /// <summary>
        /// A JObject keeps this part as an untyped JSON tree holding whatever keys arrive, not
        /// bound to a class.
        /// </summary>
        [JsonProperty(PropertyName = "appConfigPolicy")]
        public JObject AppConfigPolicy { get; set; }

        /// <summary>
        /// Bound to accessControlServiceConfig, the long form behind the short property name.
        /// </summary>
        [JsonProperty(PropertyName = "accessControlServiceConfig")]
        public AccessControlServiceConfig ACSConfig { get; set; }

        [JsonProperty(PropertyName = "secondaryDSAuthToken")]
        public string SecondaryDSAuthToken { get; set; }

        [JsonProperty(PropertyName = "spaSessionActivityUrl")]
        public string SpaSessionActivityUrl { get; set; }

        [JsonProperty(PropertyName = "userAnalyticsData")]
        public UserAnalyticsData UserAnalyticsData { get; set; }
    }
}
