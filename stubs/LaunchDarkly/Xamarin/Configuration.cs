// Stand-in for LaunchDarkly's client SDK (not served): the client's settings. The flag service's
// address is not in the calling code: it comes from the environment variable
// FEATURE_FLAG_SERVICE_URI, by default http://127.0.0.1:8030/ (stubs/FlagService).
using System;

namespace LaunchDarkly.Xamarin
{
    public sealed class Configuration
    {
        internal const string ServiceUriVariable = "FEATURE_FLAG_SERVICE_URI";
        internal const string DefaultServiceUri = "http://127.0.0.1:8030/";

        internal Configuration(string mobileKey, bool isStreamingEnabled)
        {
            MobileKey = mobileKey;
            IsStreamingEnabled = isStreamingEnabled;
            string uri = Environment.GetEnvironmentVariable(ServiceUriVariable);
            BaseUri = new Uri(string.IsNullOrWhiteSpace(uri) ? DefaultServiceUri : uri);
        }

        public string MobileKey { get; }

        public bool IsStreamingEnabled { get; }

        public Uri BaseUri { get; }

        public static ConfigurationBuilder Builder(string mobileKey) => new ConfigurationBuilder(mobileKey);
    }
}
