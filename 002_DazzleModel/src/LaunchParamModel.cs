/*
 * Defines the JSON shape of a launch request. LaunchParamModel wraps a resource description plus a
 * lease-launch preference, ShareFile data and a browser resource ID. The nested types carry the
 * resource's client types, images, subscription properties and lease metadata. Only
 * LaunchParamModel maps explicit JSON names; the other classes rely on Json.NET matching their
 * lower-case property names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dazzle.Model
{
    public class LaunchParamModel
    {
        /// <summary>
        /// The JSON key is "resource", not the property name, so serialized payloads must use that
        /// key.
        /// </summary>
        [JsonProperty(PropertyName = "resource")]
        public ResourceModel ResourceData { get; set; }

        [JsonProperty(PropertyName = "preferLeaseLaunch")]
        public bool PreferLeaseLaunch { get; set; }

        [JsonProperty(PropertyName = "shareFileData")]
        public string ShareFileData { get; set; }

        [JsonProperty(PropertyName = "obrotroBrowserResourceID")]
        public string obrotroBrowserResourceID { get; set; }

    }

    public class ResourceModel
    {
        public List<string> clienttypes { get; set; }
        public string desktopassignmenttype { get; set; }
        public string iconurl { get; set; }
        public string id { get; set; }
        public List<ImageModel> images { get; set; }
        public bool isdesktop { get; set; }
        public List<string> keywords { get; set; }
        public string launchstatusurl { get; set; }
        public string launchurl { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string poweroffurl { get; set; }
        public int recentsposition { get; set; }
        public string shortcuturl { get; set; }
        public string shortcutvalidationurl { get; set; }
        /// <summary>
        /// Each entry pairs a property name with a list of values, so one name can carry several
        /// values.
        /// </summary>
        public List<SubscriptionPropertyModel> subscriptionproperties { get; set; }
        public string subscriptionstatus { get; set; }
        public string subscriptionurl { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Lease metadata read from the clmetadata object: whether a lease is supported, its type
        /// and version, the launch preference and the resource key.
        /// </summary>
        public ClMetadataModel clmetadata { get; set; }

        public string obrotroBrowserResourceID { get; set; }
        public string launchcancelUrl { get; set; }

        public string poweroffUrl { get; set; }
        public bool supportsInspectConnection { get; }

        public string errorDetails { get; set; }

        public bool isFixButtonClicked { get; set; } //new property added for Fix button clicked
    }

    public class ClMetadataModel
    {
        public string launchpreference { get; set; }
        public bool leasesupported { get; set; }
        public string leasetype { get; set; }
        public string leaseversion { get; set; }
        public string resourcekey { get; set; }
    }

    public class ImageModel
    {
        public int depth { get; set; }
        public int size { get; set; }
    }

    public class SubscriptionPropertyModel
    {
        public string name { get; set; }
        public List<string> values { get; set; }
    }
}
