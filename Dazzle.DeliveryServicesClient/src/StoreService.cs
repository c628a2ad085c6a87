using System;
using System.Collections.Generic;
using System.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The resource service of one store: its resource list at &lt;store&gt;/resources and each
    /// resource's ICA file at &lt;store&gt;/resources/&lt;id&gt;/launch/ica; the user's disconnected
    /// sessions at &lt;store&gt;/sessions (each one's reconnect ICA file at
    /// &lt;store&gt;/sessions/&lt;id&gt;/launch/ica), and the store's lease properties at
    /// &lt;store&gt;/leaseproperties.
    /// </summary>
    public class StoreService
    {
        private readonly Uri storeUrl;
        private readonly IDeliveryWebService web;

        public StoreService(Uri storeUrl, IDeliveryWebService web)
        {
            // A base without a trailing slash would lose its last segment in the relative URLs.
            this.storeUrl = storeUrl.AbsoluteUri.EndsWith("/", StringComparison.Ordinal) ? storeUrl : new Uri(storeUrl.AbsoluteUri + "/");
            this.web = web;
        }

        public IList<StoreResourceData> GetResources()
        {
            var resourcesUrl = new Uri(storeUrl, "resources");
            DSWebResponse response = Send(resourcesUrl, "application/json");
            var list = JsonConvert.DeserializeObject<ResourceList>(response.ContentAsString());
            var resources = list?.Resources ?? new List<StoreResourceData>();
            foreach (StoreResourceData resource in resources)
            {
                resource.IcaLaunchUrl = IcaLaunchUrlFor(resource.Id);
                resource.IconUrl = new Uri(storeUrl, "resources/" + Uri.EscapeDataString(resource.Id) + "/icon");
            }

            Tracer.DServices.Trace("{0} lists {1} resource(s)", storeUrl, resources.Count);
            return resources;
        }

        public IList<StoreSessionData> GetSessions()
        {
            DSWebResponse response = Send(new Uri(storeUrl, "sessions"), "application/json");
            var list = JsonConvert.DeserializeObject<SessionList>(response.ContentAsString());
            return list?.Sessions ?? new List<StoreSessionData>();
        }

        /// <summary>
        /// The ICA file that reconnects the session.
        /// </summary>
        public string GetReconnectIcaFile(string sessionId)
        {
            return GetIcaFile(new Uri(storeUrl, "sessions/" + Uri.EscapeDataString(sessionId) + "/launch/ica"));
        }

        /// <summary>
        /// The store's lease properties, as the JSON document the store sends.
        /// </summary>
        public string GetLeaseProperties()
        {
            return Send(new Uri(storeUrl, "leaseproperties"), "application/json").ContentAsString();
        }

        public Uri IcaLaunchUrlFor(string resourceId)
        {
            return new Uri(storeUrl, "resources/" + Uri.EscapeDataString(resourceId) + "/launch/ica");
        }

        /// <summary>
        /// Launch parameters, when given, are posted as the JSON body of the request.
        /// </summary>
        public string GetIcaFile(Uri icaLaunchUrl, string launchParamJson = null)
        {
            return Send(icaLaunchUrl, "application/x-ica", launchParamJson).ContentAsString();
        }

        /// <summary>
        /// The icon's PNG bytes, or null when the store has no icon for the resource.
        /// </summary>
        public byte[] GetIcon(Uri iconUrl)
        {
            var request = new DSWebRequest(iconUrl) { Method = HttpMethod.GET, ReferenceUri = storeUrl };
            DSWebResponse response = web.SendAndReceive(request);
            if (response.Status == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (response.Status != HttpStatusCode.OK)
            {
                throw new CommsError(iconUrl, "The store answered " + (int)response.Status + " for " + iconUrl);
            }

            return response.Content;
        }

        private DSWebResponse Send(Uri url, string accept, string jsonBody = null)
        {
            var request = new DSWebRequest(url) { Method = HttpMethod.GET, ReferenceUri = storeUrl };
            if (jsonBody != null)
            {
                request.Method = HttpMethod.POST;
                request.ContentType = ContentType.Json;
                request.Content = jsonBody;
            }

            request.Headers.Add("Accept", accept);
            DSWebResponse response = web.SendAndReceive(request);
            if (response.Status == HttpStatusCode.Unauthorized)
            {
                throw new CommsError(url, "The store refused the sign-in for " + url, CredentialsFailure.CanAuthenticate);
            }

            if (response.Status == HttpStatusCode.NotFound)
            {
                throw new CommsError(url, "The store has no " + url, CredentialsFailure.None, ErrorType.ResourceNotFound);
            }

            if (response.Status != HttpStatusCode.OK)
            {
                throw new CommsError(url, "The store answered " + (int)response.Status + " for " + url);
            }

            return response;
        }

        private class ResourceList
        {
            [JsonProperty("resources")]
            public List<StoreResourceData> Resources { get; set; }
        }

        private class SessionList
        {
            [JsonProperty("sessions")]
            public List<StoreSessionData> Sessions { get; set; }
        }
    }
}
