/*
 * Sends a GET request with the logged-on user's default credentials. A server's error status is
 * returned as an ordinary response, and only a failure to get any answer at all becomes an
 * exception.
 */
using System;
using System.IO;
using System.Net;

namespace SSOnChecker.Http
{
    /// <summary>An HTTP GET request sent with HttpWebRequest</summary>
    public class HttpRequest : IHttpRequest
    {
        /// <inheritdoc />
        public Uri Url { get; set; }

        /// <inheritdoc />
        /// <remarks>An error status is returned as a response; a URL that is not HTTP(S) or a server that cannot be reached throws CheckerException.</remarks>
        public HttpResponse GetResponse()
        {
            if (this.Url.Scheme != Uri.UriSchemeHttp && this.Url.Scheme != Uri.UriSchemeHttps)
            {
                throw new CheckerException("Not an HTTP URL: {0}", this.Url);
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Url);
            request.Method = "GET";
            // With this set, the request can answer an integrated Windows authentication challenge
            // with the current user's credentials.
            request.UseDefaultCredentials = true;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // For a 4xx or 5xx status, GetResponse throws a WebException that still carries
                // the response. For example, a 401 is read here and returned with its code and
                // body.
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    return Read(response);
                }
            }
            catch (WebException ex)
            {
                // This is reached when there is no HTTP response at all, such as a DNS failure, a
                // refused connection or a timeout.
                throw new CheckerException("Could not reach {0}: {1}", this.Url, ex.Message);
            }
        }

        private static HttpResponse Read(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return new HttpResponse { HttpCode = response.StatusCode, Body = reader.ReadToEnd() };
            }
        }
    }
}
