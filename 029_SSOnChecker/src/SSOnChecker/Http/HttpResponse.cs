using System.Net;

namespace SSOnChecker.Http
{
    /// <summary>The answer to an IHttpRequest</summary>
    public class HttpResponse
    {
        /// <summary>The HTTP status code</summary>
        public HttpStatusCode HttpCode { get; set; }

        /// <summary>The body, as text</summary>
        public string Body { get; set; }
    }
}
