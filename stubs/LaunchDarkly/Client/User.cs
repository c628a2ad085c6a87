// Stand-in for LaunchDarkly's client SDK (not served): the user the flags are asked for.
using System.Collections.Generic;

namespace LaunchDarkly.Client
{
    public sealed class User
    {
        internal User(string key, IDictionary<string, string> custom)
        {
            Key = key;
            Custom = new Dictionary<string, string>(custom);
        }

        public string Key { get; }

        public IReadOnlyDictionary<string, string> Custom { get; }

        public static UserBuilder Builder(string key) => new UserBuilder(key);
    }
}
