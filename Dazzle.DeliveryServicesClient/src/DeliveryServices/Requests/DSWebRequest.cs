using System;
using System.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// One HTTP request to a store service: where, how, and with which headers and body.
    /// </summary>
    public class DSWebRequest
    {
        public DSWebRequest(Uri uri)
        {
            Uri = uri;
            Method = HttpMethod.GET;
            Headers = new WebHeaderCollection();
        }

        /// <summary>
        /// A copy of another request, headers included.
        /// </summary>
        public DSWebRequest(DSWebRequest other)
            : this(other.Uri)
        {
            Method = other.Method;
            ReferenceUri = other.ReferenceUri;
            ContentType = other.ContentType;
            Content = other.Content;
            Headers.Add(other.Headers);
        }

        public Uri Uri { get; set; }

        public HttpMethod Method { get; set; }

        /// <summary>
        /// The store address that the sign-in for this request belongs to.
        /// </summary>
        public Uri ReferenceUri { get; set; }

        public WebHeaderCollection Headers { get; }

        public ContentType ContentType { get; set; }

        public string Content { get; set; }
    }
}
