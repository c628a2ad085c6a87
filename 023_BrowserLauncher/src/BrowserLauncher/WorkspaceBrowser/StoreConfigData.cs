using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// One store's configuration as the browser receives it.
    /// </summary>
    public class StoreConfigData
    {
        [JsonProperty(PropertyName = "endpointsInfo")]
        public EndpointsInfo EndpointsInfo { get; set; }

        [JsonProperty(PropertyName = "parsedAccountXml")]
        public ParsedAccountsXML ParsedAccountXml { get; set; }
    }
}
