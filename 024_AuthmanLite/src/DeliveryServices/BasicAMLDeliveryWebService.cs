/*
 * Turns a DSWebRequest into an HTTPFetch call and turns the result dictionary back into a
 * DSWebResponse, blocking until the fetch finishes. The store whose client serves the request is
 * the one fixed at construction, else the request's own ReferenceUri. A failure the fetch reports
 * becomes a CommsError.
 */
using System.Net;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Sends store requests over AuthmanLite's HTTP client (HTTPFetch): one client, with its
    /// cookies, per store (the request's ReferenceUri, or the store given here).
    /// </summary>
    public class BasicAMLDeliveryWebService : IDeliveryWebService
    {
        private readonly string referenceUri;

        public BasicAMLDeliveryWebService(string referenceUri = null)
        {
            this.referenceUri = referenceUri;
        }

        public DSWebResponse SendAndReceive(DSWebRequest request)
        {
            var headers = new Dictionary<string, string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers[name] = request.Headers[name];
            }
            // A JSON request gets application/json unless a Content-Type header is already
            // present.
            if (request.ContentType == ContentType.Json && !headers.ContainsKey("Content-Type"))
            {
                headers["Content-Type"] = "application/json";
            }

            // Only POST carries a body. Every other method is sent without one, and a new GUID
            // gives each fetch its own id.
            var result = HTTPFetch.Fetch(new FetchParams
            {
                Id = Guid.NewGuid().ToString(),
                Method = request.Method.ToString(),
                Url = request.Uri.ToString(),
                Headers = headers,
                Body = request.Method == HttpMethod.POST ? request.Content : null,
                ReferenceUri = referenceUri ?? request.ReferenceUri?.ToString()
            }).GetAwaiter().GetResult();

            // A result holding errorDescription is a failure; its status, headers and body are not
            // read.
            if (result.TryGetValue("errorDescription", out object error))
            {
                throw new CommsError(request.Uri, "Request to " + request.Uri + " failed: " + error, CredentialsFailure.None);
            }

            var responseHeaders = new WebHeaderCollection();
            string contentType = null;
            foreach (var header in (Dictionary<string, string>)result["headers"])
            {
                // The content type is picked from the raw headers, ignoring case, before the
                // collection gets the chance to refuse that header.
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                }
                try
                {
                    responseHeaders.Add(header.Key, header.Value);
                }
                catch (ArgumentException)
                {
                    // A header the collection refuses to hold is left out.
                }
            }
            // The status code arrives boxed as an int and the body as base64 text, which is
            // decoded here into bytes.
            return DSWebResponse.Success((HttpStatusCode)(int)result["statusCode"], Convert.FromBase64String((string)result["body"]), contentType, request.Uri, responseHeaders);
        }
    }
}
