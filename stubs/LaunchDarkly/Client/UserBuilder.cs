// Stand-in for LaunchDarkly's client SDK (not served): builds a User with custom attributes.
using System.Collections.Generic;

namespace LaunchDarkly.Client
{
    public sealed class UserBuilder
    {
        private readonly string key;
        private readonly Dictionary<string, string> custom = new Dictionary<string, string>();

        internal UserBuilder(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// Sets a custom attribute; a later call with the same name replaces the value.
        /// </summary>
        public UserBuilder Custom(string name, string value)
        {
            custom[name] = value;
            return this;
        }

        public User Build() => new User(key, custom);
    }
}
