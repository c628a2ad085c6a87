/*
 * Adapts an open Microsoft.Win32.RegistryKey to IRegistryKey by passing Name and GetValue straight
 * through. The constructor is private and Wrap turns null into null, so every instance holds a
 * key.
 */
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// An IRegistryKey that reads an open RegistryKey.
    /// </summary>
    public sealed class LiveRegistryKey : IRegistryKey
    {
        private readonly RegistryKey key;

        private LiveRegistryKey(RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// Null stays null.
        /// </summary>
        public static IRegistryKey Wrap(RegistryKey key)
        {
            return key == null ? null : new LiveRegistryKey(key);
        }

        public string Name
        {
            get { return key.Name; }
        }

        public object GetValue(string name, object defaultValue)
        {
            // When the value name is absent, defaultValue is returned.
            return key.GetValue(name, defaultValue);
        }
    }
}
