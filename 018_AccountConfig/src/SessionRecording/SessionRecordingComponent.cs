/*
 * Defines the JSON message shapes read from SRA: a base carrying a messageId, and a store-info
 * message that adds a correlation id and store URL.
 */
using AccountConfigLib;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Pipes;

namespace AccountConfig.SessionRecording
{
    public class SraToCwaMsg
    {
        [JsonProperty(PropertyName = "messageId")]
        public SraToCwaMessages MessageId { get; set; }
    }

    public class SraToCwaStoreInfoMsg : SraToCwaMsg
    {
        /// <summary>
        /// JSON property names are camelCase and must match the sender.
        /// </summary>
        [JsonProperty(PropertyName = "correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }
    }
}
