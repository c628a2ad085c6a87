using Newtonsoft.Json;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Message Wrapper class for control web app messages.
    /// </summary>
    /// <typeparam name="T">Template parameter.</typeparam>
    public class CwaToSraMsg<T> : CwaToSraBaseMsg
    {
        /// <summary>
        /// Sets/ gets correlationId. This is optional except for the loadController request.
        /// </summary>
        [JsonProperty(PropertyName = "correlationId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Sets/ gets storeUrl. This is exclusively for the loadController message, not applicable for the rest.
        /// </summary>
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// Sets/ gets payload.
        /// </summary>
        [JsonProperty(PropertyName = "payload")]
        public T Payload { get; set; }
    }
}
