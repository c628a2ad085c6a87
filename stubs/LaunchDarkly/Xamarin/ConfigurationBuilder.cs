// Stand-in for LaunchDarkly's client SDK (not served): builds a Configuration.
namespace LaunchDarkly.Xamarin
{
    public sealed class ConfigurationBuilder
    {
        private readonly string mobileKey;
        private bool isStreamingEnabled = true;

        internal ConfigurationBuilder(string mobileKey)
        {
            this.mobileKey = mobileKey;
        }

        /// <summary>
        /// This stand-in always asks once at Init; streaming updates are not offered.
        /// </summary>
        public ConfigurationBuilder IsStreamingEnabled(bool enabled)
        {
            isStreamingEnabled = enabled;
            return this;
        }

        public Configuration Build() => new Configuration(mobileKey, isStreamingEnabled);
    }
}
