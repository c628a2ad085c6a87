/*
 * Maps a JSON object with the keys response, token, errorCode, errorMessage and id onto string
 * properties through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace AuthmanLite
{
    public class AMLResponse: IAMLResponse
    {
        [JsonProperty("response")]
        public string Response { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// The C# name ErrorMsg differs from the JSON key errorMessage, and the attribute maps one
        /// to the other.
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMsg { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        public AMLResponse()
        {
        }
    }
}
