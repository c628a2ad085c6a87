using System.Net;
using System.Net.Http;

namespace Dazzle.BaseClassLibrary.Net;

/// <summary>
/// Base of the HTTP clients that fetch over WinHTTP: holds the handler that a subclass builds.
/// </summary>
public abstract class FetchHttpClientBase
{
    protected WinHttpHandler? winHttpHandler;

    public abstract void InstantiateHttpClientHandler(ICredentials? credentials, bool proxyEnabled,
        bool enableWindowsAuthentication = false, bool includeClientCertificate = false);
}
