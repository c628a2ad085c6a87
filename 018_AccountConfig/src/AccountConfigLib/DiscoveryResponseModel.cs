using System.Collections.Generic;
using Newtonsoft.Json;

namespace AccountConfigLib
{
    /// <summary>The part of a GACS discovery document that names the workspace settings endpoints.</summary>
    public class DiscoveryResponseModel
    {
        [JsonProperty("workspace")]
        public WorkspaceDiscovery Workspace { get; set; }
    }

    public class WorkspaceDiscovery
    {
        [JsonProperty("gacsSettingsEndpoints")]
        public List<GacsSettingsEndpoint> GacsSettingsEndpointsList { get; set; }
    }

    public class GacsSettingsEndpoint
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
