/*
 * Sets up a Windows HTTP handler that records the server certificate seen during the TLS
 * handshake, so a caller can read it with getCertificate after a request has run.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;

namespace Dazzle.BaseClassLibrary.Net;

[SupportedOSPlatform("windows")]
public class FetchCertHttpClient : FetchHttpClientBase
{
    /// <summary>
    /// Null until a handshake reaches the validation callback; each later handshake replaces it.
    /// </summary>
    private X509Certificate2? certificate;

    public override void InstantiateHttpClientHandler(ICredentials? credentials, bool proxyEnabled,
        bool   enableWindowsAuthentication = false, bool includeClientCertificate = false)
    {
        // Built only once, so later calls keep the first proxy choice and credentials.
        if (winHttpHandler is null)
        {
            winHttpHandler = new WinHttpHandler()
            {
                WindowsProxyUsePolicy         = proxyEnabled ? WindowsProxyUsePolicy.UseWinInetProxy : WindowsProxyUsePolicy.DoNotUseProxy,
                CookieUsePolicy               = CookieUsePolicy.IgnoreCookies,
                DefaultProxyCredentials       = credentials,
                AutomaticRedirection          = false,
                ReceiveHeadersTimeout         = TimeSpan.FromSeconds(60),
                ReceiveDataTimeout            = TimeSpan.FromSeconds(60),
                ServerCertificateValidationCallback = (request, cert, chain, sslErrors) =>
                {
                    // The certificate is kept even when validation fails, but the connection
                    // succeeds only when there are no SSL policy errors.
                    if (cert is not null)
                        certificate = new X509Certificate2(cert);

                    return sslErrors == System.Net.Security.SslPolicyErrors.None;
                },
            };
        }
    }

    public X509Certificate2? getCertificate() => certificate;
}
