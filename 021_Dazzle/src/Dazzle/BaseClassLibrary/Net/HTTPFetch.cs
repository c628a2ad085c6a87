/*
 * Sends HTTP requests described by FetchParams and returns the outcome as a dictionary of plain
 * values that can go back to the page. Fetch takes or creates an HttpClient keyed by the request's
 * ReferenceUri, so requests for one store share cookies. ClearFetchHttpClient removes and disposes
 * those clients. SendSimpleRequest is separate and uses a new WebClient for each call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// HTTP requests made natively on behalf of the page. One client (with its cookies) is kept
    /// per store reference; ClearFetchHttpClient drops one store's client, or all for "".
    /// </summary>
    public static class HTTPFetch
    {
        /// <summary>
        /// Each client has its own CookieContainer, so cookies one store sets are not sent with
        /// another store's requests; a null reference is stored under "".
        /// </summary>
        private static readonly ConcurrentDictionary<string, HttpClient> clients = new ConcurrentDictionary<string, HttpClient>();

        /// <summary>
        /// Result keys: id, statusCode, headers (name to value), body (base64); on a failure
        /// errorCode and errorDescription instead.
        /// </summary>
        public static async Task<Dictionary<string, object>> Fetch(FetchParams fetchParams)
        {
            // The id is set before the try, so a failed request still carries it and the caller
            // can match the reply to its request.
            var result = new Dictionary<string, object> { { "id", fetchParams.Id } };
            try
            {
                // A null or empty Method means GET.
                var request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(fetchParams.Method) ? "GET" : fetchParams.Method), fetchParams.Url);
                string contentType = null;
                foreach (var header in fetchParams.Headers ?? new Dictionary<string, string>())
                {
                    // Content-Type belongs on the content, not on the request headers, so it is
                    // held back for the body; if there is no body it is dropped.
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = header.Value;
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                if (fetchParams.Body != null)
                {
                    // The body is always sent as UTF-8, and its media type defaults to
                    // application/json when no Content-Type header was given.
                    request.Content = new StringContent(fetchParams.Body, Encoding.UTF8, contentType ?? "application/json");
                }

                using (var response = await GetClient(fetchParams.ReferenceUri).SendAsync(request).ConfigureAwait(false))
                {
                    // Response and content headers are merged, and repeated names are joined, e.g.
                    // two Set-Cookie values "a=1" and "b=2" give "a=1, b=2".
                    var headers = response.Headers.Concat(response.Content.Headers)
                        .GroupBy(h => h.Key)
                        .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)));
                    var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    result["statusCode"] = (int)response.StatusCode;
                    result["headers"] = headers;
                    // Base64 lets a binary body travel as a string.
                    result["body"] = Convert.ToBase64String(body);
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("HTTPFetch of {0} failed: {1}", fetchParams.Url, ex.Message);
                // An invalid URL or method, a network failure or a timeout ends here; the result
                // then has errorCode and errorDescription in place of the response keys.
                result["errorCode"] = "AML_HTTP_FETCH_EXCEPTION";
                result["errorDescription"] = ex.Message;
            }
            return result;
        }

        /// <summary>A plain GET; returns the body, or null when the request fails.</summary>
        public static string SendSimpleRequest(string url)
        {
            try
            {
                using (var client = new WebClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Request to {0} failed: {1}", url, ex.Message);
                return null;
            }
        }

        public static void ClearFetchHttpClient(string referenceUri)
        {
            if (string.IsNullOrEmpty(referenceUri))
            {
                // A null or empty reference clears every client; TryRemove makes sure each client
                // is removed and disposed once, even if another thread is clearing at the same
                // time.
                foreach (var key in clients.Keys)
                {
                    if (clients.TryRemove(key, out var c))
                    {
                        c.Dispose();
                    }
                }
            }
            else if (clients.TryRemove(referenceUri, out var client))
            {
                client.Dispose();
            }
        }

        private static HttpClient GetClient(string referenceUri)
        {
            // Under contention GetOrAdd can run the factory more than once, but only one client is
            // stored and returned for a key.
            return clients.GetOrAdd(referenceUri ?? string.Empty, _ => new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }));
        }
    }
}
