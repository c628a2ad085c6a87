using Http = SSOnChecker.Http;

namespace SSOnChecker
{
    /// <summary>Factory for created classes that implement IHttpRequest</summary>
    public class HttpRequestFactory : IHttpRequestFactory
    {
        /// <summary>Builds an instance of IHttpRequest</summary>
        /// <returns>an instance of IHttpRequest</returns>
        public Http.IHttpRequest BuildRequest()
        {
            return new Http.HttpRequest();
        }
    }
}
