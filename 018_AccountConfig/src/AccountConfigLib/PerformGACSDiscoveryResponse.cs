using System.Collections.Generic;
using AccountConfig;
using Newtonsoft.Json;

namespace AccountConfigLib
{
    /// <summary>
    /// The page's GACS discovery result for an address: its signed document, the stores it names
    /// and the settings endpoints; ErrorCode/ErrorDescription when it failed.
    /// </summary>
    public class PerformGACSDiscoveryResponse
    {
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("rawDiscoveryResponse")]
        public string RawDiscoveryResponse { get; set; }

        [JsonProperty("storeUrls")]
        public List<AddressDiscoveredStore> StoreUrls { get; set; }

        [JsonProperty("gacsSettingsEndpoints")]
        public GacsSettingsEndPoints GacsSettingsEndpoints { get; set; }
    }
}
