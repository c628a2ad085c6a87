using Newtonsoft.Json;

namespace AccountConfigLib
{
    /// <summary>
    /// The page's answer to where a store URL is reached from (inside or outside its network).
    /// </summary>
    public class GetNetworkLocationResponse
    {
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }

        [JsonProperty("networkLocation")]
        public string NetworkLocation { get; set; }
    }
}
