using Http = SSOnChecker.Http;

namespace SSOnChecker
{
    /// <summary>Factory for created classes that implement IHttpRequest</summary>
    public interface IHttpRequestFactory
    {
        /// <summary>Builds an instance of IHttpRequest</summary>
        /// <returns>an instance of IHttpRequest</returns>
        Http.IHttpRequest BuildRequest();
    }
}
