using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A cookie as the browser sends and receives it; ExpirationDate is in Unix seconds and is
    /// not set for a session cookie.
    /// </summary>
    public class SerializableCookie
    {
        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "session")]
        public bool IsSession { get; set; }

        [JsonProperty(PropertyName = "expirationDate")]
        public long ExpirationDate { get; set; }

        [JsonProperty(PropertyName = "httpOnly")]
        public bool HttpOnly { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "sameSite")]
        public string SameSite { get; set; }

        [JsonProperty(PropertyName = "secure")]
        public bool Secure { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
