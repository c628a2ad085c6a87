using Newtonsoft.Json;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Base Message Wrapper class.
    /// </summary>
    public class CwaToSraBaseMsg
    {
        /// <summary>
        /// Sets / gets the message id. It is required in all messages.
        /// </summary>
        [JsonProperty(PropertyName = "messageId")]
        public CwaToSraMessages MessageId { get; set; }
    }
}
