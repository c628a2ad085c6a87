using System;
using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// The fields are public and lowercase so their names line up with the roaming store payload.
    /// ToDictionary maps them onto Config keys.
    /// </summary>
    public class RoamingAccountsEndpoints : EventArgs
    {
        /// <summary>
        /// Store/SubscribedSaaS ID
        /// </summary>
        public string id;

        /// <summary>
        /// Store GUID
        /// </summary>
        public string storeGuid;

        /// <summary>
        /// User defined store name
        /// </summary>
        public string name;

        /// <summary>
        /// Store site description
        /// </summary>
        public string description;

        /// <summary>
        /// True if the store is a 'Published' store. False if the store is a 'Subscribed' store
        /// </summary>
        public bool? published;

        public String contentHash;

        public String serviceRecordID;

        public String discoveryURL;

        public string type;

        public List<IDictionary<string, string>> properties;

        /// <summary>
        /// List of Gateway objects
        /// </summary>
        public IList<Gateway> gateways;

        /// <summary>
        /// Beacon Object
        /// </summary>
        public Beacons beacons;

        public String updaterType;

        public IList<string> plugins;

        public IDictionary<string, string> ToDictionary()
        {
            // Lookups by key ignore case.
            var ret = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
                { Config.RoamingEndpointAccountServiceUrl, "https://" + new Uri(discoveryURL).Host + "/Obrotro/Roaming/Accounts"},
                { Config.RoamingEndpointContentHash, contentHash },
                { Config.RoamingEndpointDescription, description },
                { Config.RoamingEndpointIsPublished, published?.ToString() },
                { Config.RoamingEndpointName, name },
                { Config.RoamingEndpointUpdaterType, updaterType },
                { Config.RoamingEndpointPlugins, plugins != null ? string.Join(", ", plugins) : string.Empty },
                { Config.RoamingEndpointserviceRecordID, serviceRecordID },
                { Config.RoamingEndpointid, id },
                { Config.RoamingEndpointdiscoveryURL, discoveryURL }
            };

            return ret;
        }
    }

    public class Beacons
    {
        public IList<string> Internal;
        public IList<string> External;
    }

    public class Gateway
    {
        public string Name;
        public bool Default;
        public string Edition;
        public string RewriteMode;
        public string Auth;
        public string Location;
    }
}
