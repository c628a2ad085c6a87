/*
 * Carries one store's configuration: token service, OIDC and auth domain values, a login-prompt
 * flag, store type, network and gateway locations, the store name, and an optional list of
 * secondary-token URLs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AuthmanLite
{
    public class StoreConfigurationModel
    {
        public string tokenServiceURL { get; set; }
        public string oidcConfiguration { get; set; }
        public string authDomain { get; set; }
        public string acrValues { get; set; }
        public bool promptLoginEnabled { get; set; }
        public string storeType { get; set; }
        public string networkLocation { get; set; }
        public string defaultGatewayLocation { get; set; }
        public string storeName { get; set; }
        public List<string>? secondaryTokenWhitelistUrls { get; set; }
    }
}
