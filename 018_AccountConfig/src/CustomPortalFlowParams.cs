/*
 * Data shapes for store discovery and custom portal setup, mapped to JSON by Newtonsoft. Fields
 * with JsonProperty use the names given there. ConfigSettingsRequestObject and
 * AddAccountWithoutUIParams have no attributes, so their fields use their names as written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AccountConfig
{
    public class CustomPortalFlowParams
    {
        [JsonProperty("storeUrl")]
        public string storeUrl;

        [JsonProperty("gacsSettingsEndPoints")]
        public GacsSettingsEndPoints gacsSettingsEndPoints;
        
        [JsonProperty("userInput")]
        public string userInput;
        
        [JsonProperty("storeID")]
        public string storeID;
        
        [JsonProperty("gacsStoreAllowType")]
        public string gacsStoreAllowType;
        
        [JsonProperty("configuredByAdmin")]
        public string configuredByAdmin;
        
        [JsonProperty("gacsDiscoveryInfo")]
        public GacsDiscoveryModel GacsDiscoveryInfo;
    }

    public class ConfigSettingsRequestObject
    {
        public string type;

        public List<string> storeUrls;

        public string address;
    }

    public class AddressDiscoveredStore
    {
        [JsonProperty("storeUrl")]
        public string storeUrl;

        [JsonProperty("isSelected")]
        public bool isSelected;

        [JsonProperty("settingsAvailability")]
        public string settingsAvailability;

        [JsonProperty("type")]
        public string type;

        
        [JsonProperty("gacsStoreAllowType")]
        public string gacsStoreAllowType;
    }

    public class DiscoveredStoreWithAddress
    {
        [JsonProperty("storeUrls")]
        public List<AddressDiscoveredStore> storeUrls;

        [JsonProperty("address")]
        public string address;

        [JsonProperty("isEmail")]
        public bool isEmail;

        [JsonProperty("configuredByAdmin")]
        public string configuredByAdmin;

        /// <summary>
        /// Differs in casing from the gacsSettingsEndPoints name in CustomPortalFlowParams.
        /// Newtonsoft matches names case-insensitively when reading, but writes this exact casing.
        /// </summary>
        [JsonProperty("gacsSettingsEndpoints")]
        public GacsSettingsEndPoints gacsSettingsEndpoints;
    }

    public class GacsSettingsEndPoints
    {
        /// <summary>
        /// The JSON keys public and private are C# keywords, so the attributes map them to other
        /// field names.
        /// </summary>
        [JsonProperty("public")]
        public GACSPublicEndPoint publicEndPoint;

        [JsonProperty("private")]
        public GACSPrivateEndPoint privateEndPoint;
    }

    public class GACSPublicEndPoint
    {
        [JsonProperty("url")]
        public string url;

        [JsonProperty("authenticationType")]
        public string authenticationType;
    }

    public class GACSPrivateEndPoint
    {
        [JsonProperty("url")]
        public string url;

        [JsonProperty("authenticationType")]
        public string authenticationType;
    }

    /// <summary>
    /// Without attributes, these fields serialize under their own names, such as storeUrl and
    /// isDiscoveredByEmail.
    /// </summary>
    public class AddAccountWithoutUIParams
    {
        public string storeUrl;
        public bool isDiscoveredByEmail;
        public string sourceAddress;
        public string configuredByAdmin;
        public bool allowCredUi;
        public string storeID;
    }
}
