using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Net;

namespace BrowserLauncherHelper
{
    /// <summary>
    /// The program's web view cookies for the identity providers: cookies the browser hands over
    /// are kept (a cookie replaces one of the same name, domain and path), and a URL gets every
    /// unexpired cookie whose domain covers its host and whose path covers its path.
    /// </summary>
    public class WebViewCookieJar : IIDPCookieTransporter
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        public void SetWebViewCookies(Dictionary<string, List<Cookie>> cookiesByDomain)
        {
            lock (cookies)
            {
                foreach (Cookie cookie in cookiesByDomain.Values.SelectMany(list => list))
                {
                    cookies.RemoveAll(c => c.Name == cookie.Name
                        && string.Equals(c.Domain, cookie.Domain, StringComparison.OrdinalIgnoreCase)
                        && c.Path == cookie.Path);
                    cookies.Add(cookie);
                }
            }
        }

        public Dictionary<string, List<Cookie>> GetWebViewCookies(List<string> urls)
        {
            var result = new Dictionary<string, List<Cookie>>();
            lock (cookies)
            {
                foreach (string url in urls)
                {
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                    {
                        continue;
                    }

                    result[url] = cookies.Where(c => DomainMatches(uri.Host, c.Domain)
                            && uri.AbsolutePath.StartsWith(string.IsNullOrEmpty(c.Path) ? "/" : c.Path, StringComparison.Ordinal)
                            && (c.IsSession || c.Expires.ToUniversalTime() > DateTime.UtcNow))
                        .ToList();
                }
            }

            return result;
        }

        private static bool DomainMatches(string host, string domain)
        {
            string bare = (domain ?? string.Empty).TrimStart('.');
            return string.Equals(host, bare, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + bare, StringComparison.OrdinalIgnoreCase);
        }
    }
}
