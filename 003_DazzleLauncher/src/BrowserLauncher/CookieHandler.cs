using System;
using System.Collections.Generic;
using System.Linq;

namespace BrowserLauncher
{
    /// <summary>
    /// Cookies of the store's responses that a content launch hands on to the browser.
    /// </summary>
    public static class CookieHandler
    {
        public const string NgsCookieName = "NGS";

        /// <summary>
        /// The "NGS=value" pair of the first Set-Cookie header ("Set-Cookie: NGS=...; Path=/")
        /// that sets it, or an empty string.
        /// </summary>
        public static string ExtractNgsCookie(IEnumerable<string> headers)
        {
            foreach (string header in headers ?? Enumerable.Empty<string>())
            {
                int colon = header.IndexOf(':');
                if (colon < 0 || !header.Substring(0, colon).Trim().Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string pair = header.Substring(colon + 1).Split(';')[0].Trim();
                if (pair.StartsWith(NgsCookieName + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return pair;
                }
            }
            return string.Empty;
        }
    }
}
