using System;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// One resource as the store lists it.
    /// </summary>
    public class StoreResourceData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Application, Desktop, Document, SaaS or Url.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Backslash-separated category path, e.g. Office\Tools.
        /// </summary>
        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// Where the resource's ICA file is fetched from; set by StoreService.
        /// </summary>
        [JsonIgnore]
        public Uri IcaLaunchUrl { get; set; }

        /// <summary>
        /// Where the resource's icon (PNG) is fetched from; set by StoreService.
        /// </summary>
        [JsonIgnore]
        public Uri IconUrl { get; set; }
    }
}
