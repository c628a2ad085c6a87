using Newtonsoft.Json;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Message wrapper class for the exit messages.
    /// </summary>
    public class CwaToSraExitMsg
    {
        /// <summary>
        /// sets / gets the Activity Mode.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public ActivityType ActivityType { get; set; }

        /// <summary>
        /// sets / gets the reason for the exit of the activity mode, passed in the updateActivity message.
        /// </summary>
        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }
    }
}
