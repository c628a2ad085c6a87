using System;

namespace CtxNetworking.CLI
{
    /// <summary>A URL split into its parts; GetUrl gives it back whole.</summary>
    public class UrlComponentsCLI
    {
        private readonly Uri uri;

        public UrlComponentsCLI(string url)
        {
            uri = new Uri(url);
        }

        public string Scheme => uri.Scheme;
        public string Host => uri.Host;
        public int Port => uri.Port;
        public string Path => uri.AbsolutePath;

        public string GetUrl()
        {
            return uri.ToString();
        }
    }
}
