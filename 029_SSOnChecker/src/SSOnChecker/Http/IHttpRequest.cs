using System;

namespace SSOnChecker.Http
{
    /// <summary>An HTTP GET request</summary>
    public interface IHttpRequest
    {
        /// <summary>The URL to request</summary>
        Uri Url { get; set; }

        /// <summary>Sends the request</summary>
        /// <returns>the status code and body returned by the server</returns>
        HttpResponse GetResponse();
    }
}
