namespace Dazzle.Logger {
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;

    /// <summary>
    ///     Caches some of the data within the Registry Key.
    /// </summary>
    public class CachedRegistryKey : IDisposable {
        private RegistryKey key;

        private IList<string> names;

        /// <summary>
        ///     Create a new instance of the cached Registry Key
        /// </summary>
        /// <param name="key">Your key</param>
        public CachedRegistryKey(RegistryKey key) {
            this.key = key;
            if (key != null) {
                try {
                    // Value names are read once here; names added to or removed from the key later
                    // are not seen by GetValue.
                    this.names = key.GetValueNames();
                } catch (Exception) {
                    // A key whose names cannot be read is treated as missing, so GetValue returns
                    // the default and Dispose does not close it.
                    this.key = null;
                }
            }
        }

        /// <summary>
        ///     Returns the underlying Key
        /// </summary>
        public RegistryKey Key {
            get { return this.key; }
        }

        public override string ToString() {
            return "CachedRegistryKey(" + this.key + ")";
        }

        public object GetValue(string valuename, object defaultValue) {
            if (this.key != null) {
                foreach (string name in this.names) {
                    // Only the stored name is trimmed; valuename is compared as given, so " Level
                    // " matches "level" but "level " does not.
                    if (name.Trim().Equals(valuename, StringComparison.OrdinalIgnoreCase)) {
                        return this.key.GetValue(name, defaultValue);
                    }
                }
            }

            return defaultValue;
        }

        public void Dispose() {
            if (this.key != null) {
                // Setting key to null makes a second Dispose do nothing.
                this.key.Close();
                this.key = null;
            }
        }
    }
}
