/*
 * Newtonsoft model: a company object holding a list of sites, each kept as a raw key/value
 * dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using AccountConfig;

namespace AccountConfig
{
    public class GacsUrlMapping
    {
        [JsonProperty("company")]
        public Company Company { get; set; }
    }

    public class Company
    {
        [JsonProperty("sites")]
        public List<Dictionary<string, object>> Sites { get; set; }
    }
}
