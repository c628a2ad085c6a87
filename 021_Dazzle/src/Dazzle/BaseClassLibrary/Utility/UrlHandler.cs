using System;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class UrlHandler
    {
        /// <summary>
        /// The URL as it may appear in logs: scheme, host, port and path, without query or fragment
        /// (they can carry tokens). Text that is not an absolute URL is returned as it is.
        /// </summary>
        public static string GetUrlForLogs(string url)
        {
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return url;
            }
            return uri.GetLeftPart(UriPartial.Path);
        }
    }
}
