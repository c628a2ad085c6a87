using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The answer of a store service: status, headers and body.
    /// </summary>
    public class DSWebResponse
    {
        public HttpStatusCode Status { get; private set; }

        public byte[] Content { get; private set; }

        public string ContentType { get; private set; }

        public Uri ResponseUri { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        /// <summary>
        /// The token the sign-in gave for the request, if any.
        /// </summary>
        public string Token { get; set; }

        public static DSWebResponse Success(HttpStatusCode status, byte[] content, string contentType, Uri responseUri, WebHeaderCollection headers)
        {
            return new DSWebResponse
            {
                Status = status,
                Content = content ?? new byte[0],
                ContentType = contentType,
                ResponseUri = responseUri,
                Headers = headers ?? new WebHeaderCollection(),
            };
        }

        /// <summary>
        /// The body as UTF-8 text.
        /// </summary>
        public string ContentAsString()
        {
            return Encoding.UTF8.GetString(Content);
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllHeaders()
        {
            foreach (string key in Headers.AllKeys)
            {
                yield return new KeyValuePair<string, string>(key, Headers[key]);
            }
        }
    }
}
