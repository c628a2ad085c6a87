/*
 * Sends a DSWebRequest through HttpWebRequest. It copies the method and headers, writes a UTF-8
 * body for a POST, and reads the whole response body into a DSWebResponse. Error statuses come
 * back through the WebException path and are returned as responses.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Plain HTTP: sends the request as it is. A server that cannot be reached gives a CommsError;
    /// any HTTP status is returned as a response.
    /// </summary>
    public class BasicAuthManDeliveryWebService : IDeliveryWebService
    {
        /// <summary>
        /// Applies to both GetRequestStream and GetResponse. A timeout arrives as a WebException
        /// with no response, so it becomes a CommsError.
        /// </summary>
        private const int TimeoutMilliseconds = 30000;

        public DSWebResponse SendAndReceive(DSWebRequest request)
        {
            var http = (HttpWebRequest)WebRequest.Create(request.Uri);
            http.Method = request.Method.ToString();
            http.Timeout = TimeoutMilliseconds;
            http.AllowAutoRedirect = true;
            foreach (string name in request.Headers.AllKeys)
            {
                string value = request.Headers[name];
                // Content-Type and Accept are restricted headers that HttpWebRequest rejects
                // through its Headers collection, so they are set through their own properties.
                if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    http.ContentType = value;
                }
                else if (string.Equals(name, "Accept", StringComparison.OrdinalIgnoreCase))
                {
                    http.Accept = value;
                }
                else
                {
                    http.Headers[name] = value;
                }
            }

            try
            {
                // A GET, or a POST with null content, sends no body.
                if (request.Method == HttpMethod.POST && request.Content != null)
                {
                    // An explicit Content-Type header wins. Otherwise Json requests get
                    // application/json, and other kinds go out with no content type.
                    if (http.ContentType == null && request.ContentType == ContentType.Json)
                    {
                        http.ContentType = "application/json";
                    }

                    // ContentLength must be the UTF-8 byte count, not the string length: "é" is
                    // one char but two bytes.
                    byte[] body = Encoding.UTF8.GetBytes(request.Content);
                    http.ContentLength = body.Length;
                    using (Stream s = http.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }

                using (var response = (HttpWebResponse)http.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                using (errorResponse)
                {
                    return Read(errorResponse);
                }
            }
            catch (WebException e)
            {
                // Only failures with no HTTP response reach here, such as a refused connection or
                // a timeout.
                throw new CommsError(request.Uri, "Cannot contact " + request.Uri + ": " + e.Message, CredentialsFailure.None, e, true);
            }
        }

        private static DSWebResponse Read(HttpWebResponse response)
        {
            using (var body = new MemoryStream())
            {
                // The body is copied fully before the caller's using block disposes the response,
                // so the DSWebResponse holds its own bytes.
                response.GetResponseStream().CopyTo(body);
                return DSWebResponse.Success(response.StatusCode, body.ToArray(), response.ContentType, response.ResponseUri, response.Headers);
            }
        }
    }
}
