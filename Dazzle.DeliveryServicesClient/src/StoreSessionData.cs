using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// One of the user's disconnected sessions as the store lists it: its id and the applications
    /// (their names in the ICA file's [ApplicationServers]) that run in it.
    /// </summary>
    public class StoreSessionData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("applications")]
        public List<string> Applications { get; set; }
    }
}
