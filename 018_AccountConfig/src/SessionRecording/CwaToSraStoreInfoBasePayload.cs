using Newtonsoft.Json;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Payload for the storeInfo message sent to session recorder application.
    /// </summary>
    /// <remarks>
    /// The payload contains the username, the customerId(storename) and the account type mainly.
    /// </remarks>
    public class CwaToSraStoreInfoBasePayload
    {
        /// <summary>
        /// Sets / gets the username.
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Sets / gets the customer id.
        /// </summary>
        [JsonProperty(PropertyName = "customerId")]
        public string CustomerId { get; set; }

        /// <summary>
        /// Sets / gets the account Type.
        /// </summary>
        [JsonProperty(PropertyName = "storeType")]
        public AccountType StoreType { get; set; }

        /// <summary>
        /// Sets / gets the secondary DS auth token.
        /// </summary>
        [JsonProperty(PropertyName = "srsecondaryDSAuthToken")]
        public string SrSecondaryDSAuthToken { get; set; }
    }
}
