/*
 * Binds one store's sign-in settings to the JSON keys the browser reads, and StoreConfigData nests
 * it under parsedAccountXml. Strings stay null and flags stay false when their keys are missing.
 */
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A store's sign-in settings, as the browser's store configuration lists them.
    /// </summary>
    public class ParsedAccountsXML
    {
        [JsonProperty(PropertyName = "discoveryURL")]
        public string DiscoveryURL { get; set; }

        [JsonProperty(PropertyName = "oidcConfiguration")]
        public string OidcConfiguration { get; set; }

        [JsonProperty(PropertyName = "authDomain")]
        public string AuthDomain { get; set; }

        [JsonProperty(PropertyName = "acrValues")]
        public string AcrValues { get; set; }

        /// <summary>
        /// This is a plain bool, so after deserializing, false and an absent key cannot be told
        /// apart.
        /// </summary>
        [JsonProperty(PropertyName = "promptLoginEnabled")]
        public bool PromptLoginEnabled { get; set; }

        [JsonProperty(PropertyName = "longLivedTokenSupport")]
        public bool LongLivedTokenSupport { get; set; }
    }
}
