using Http = SSOnChecker.Http;
using System;
using System.Collections.Generic;
using System.Net;

namespace SSOnChecker
{
    /// <summary>A PNAgent Store</summary>
    /// <remarks>
    /// This class semi-replicates part of the logic in StoreFront's XmlServiceProvider.
    /// Since that logic isn't tied together very easily there needs to be both this class and XmlServiceProvider.
    /// Both methods have been changed on a number of occasions.
    /// </remarks>
    public class PnaStore : IStore
    {
        // The member variables that implement the IStore interface
        private String name;
        private Uri url;

        // required to prevent discovery from occurring multiple times (ie once in IsPassthroughEnabled, once in IsInstallStoreEnabled).
        private bool hasDiscoveryRun = false;
        // Logon methods available on the server
        private List<String> discoveredMethods = new List<string>();

        /// <summary>Overridden constructor</summary>
        /// <param name="url">the root URL of a PNAgent site</param>
        /// <param name="name">the name of the store</param>
        public PnaStore(string url, string name)
        {
            this.name = name;
            // Throws UriFormatException for a malformed URL, so construction fails before any
            // discovery.
            this.url = new Uri(url);
        }

        #region IStore Implementation

        String IStore.Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        Uri IStore.Url
        {
            get
            {
                return this.url;
            }
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows an empty method list until discovery has run.
            return string.Format("PNA name: '{0}', url: '{1}'. Auth methods: '{2}'", this.name, this.url, String.Join(", ", this.discoveredMethods.ToArray()));
        }

        /// <summary>Gets state of HTTP passthrough on the server</summary>
        /// <returns>true if passthrough is enabled on the PNA station</returns>
        public bool IsPassthroughEnabledOnServer()
        {
            // potentially triggers discovery.
            DiscoverAvailableAuthMethods();

            // note that we can only get the value of the sson flag, whether the store actually has passthrough enabled is hard to determine
            return this.discoveredMethods.Contains("sson");
        }

        /// <summary>Gets a list of the supported auth methods on the PNAgent site</summary>
        /// <returns>the list of logon methods from the PNAgent site.</returns>
        /// <remarks>this is useful for determining the auth methods and also for running any tests that might be needed.</remarks>
        public List<String> GetAvailableAuthMethods()
        {
            // potentially triggers discovery.
            DiscoverAvailableAuthMethods();
            // Returns the live internal list, so changes made by the caller alter this store's
            // results.
            return this.discoveredMethods;
        }

        /// <inheritdoc />
        public bool IsPassthroughAllowed()
        {
            return Utils.IsIwaEnabled(this.url);
        }

        /// <summary>Discovers the authentication methods available on the server</summary>
        /// <remarks>if discovery has already run then this method doesn't do anything</remarks>
        private void DiscoverAvailableAuthMethods()
        {
            // only want to run this once per store, to avoid continually hitting the web server.
            if (this.hasDiscoveryRun)
            {
                return;
            }
            // need to set to true before the actual discovery occurs, otherwise the discovery can be accidentally executed multiple times.
            this.hasDiscoveryRun = true;

            // build the appropriate url and request config.xml
            Http.IHttpRequest discoveryRequest = Dependencies.Http.BuildRequest();
            discoveryRequest.Url = this.url;

            // try and read the config.xml file for this store
            Http.HttpResponse res = discoveryRequest.GetResponse();

            // Any status other than 200, including redirects that reach this point, throws.
            if (res.HttpCode != HttpStatusCode.OK)
            {
                // its worth throwing here because by this stage we expect things to run reliably, if config.xml can't be read then errors should be thrown.
                throw new CheckerException("Returned unexpected Http code: {0}", res.HttpCode);
            }
            // read the auth methods out of the auth methods node
            // <LogonMethod>explicit</LogonMethod>
            try
            {
                // Each LogonMethod element text becomes one entry, in document order. Parse errors
                // are rethrown as CheckerException and the inner details are lost.
                this.discoveredMethods = Utils.GetNodesFromXml(res.Body, "//PNAgent_Configuration/Logon/LogonMethod");
            }
            catch (Exception)
            {
                throw new CheckerException("Could not parse config.xml");
            }
        }
    }
}
