using System;
using Dazzle.Logger;

namespace Dazzle
{
    /// <summary>
    /// Reads a setting from an ordered list of registry keys: the first key that holds the value
    /// wins, and a key that is null or lacks the value is skipped.
    /// </summary>
    public static partial class ConfigUtils
    {
        private static object Find(CachedRegistryKey[] keys, string name)
        {
            foreach (CachedRegistryKey key in keys)
            {
                object value = key?.GetValue(name, null);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// True and false are read from text ("true", "1") or from a number (non-zero is true);
        /// a value that is neither gives null.
        /// </summary>
        private static bool? ToBool(object value)
        {
            if (value is int i)
            {
                return i != 0;
            }

            if (value is long l)
            {
                return l != 0;
            }

            string s = value?.ToString().Trim();
            if (bool.TryParse(s, out bool b))
            {
                return b;
            }

            if (int.TryParse(s, out int n))
            {
                return n != 0;
            }

            return null;
        }

        public static bool GetBoolValue(CachedRegistryKey[] keys, string name, bool defaultValue)
        {
            return ToBool(Find(keys, name)) ?? defaultValue;
        }

        public static bool? GetOptionalBoolValue(CachedRegistryKey[] keys, string name, bool? defaultValue)
        {
            return ToBool(Find(keys, name)) ?? defaultValue;
        }

        /// <summary>
        /// The module's shared configuration is the same ordered set of registry keys.
        /// </summary>
        public static bool GetBoolValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, bool defaultValue)
        {
            return GetBoolValue(keys, name, defaultValue);
        }

        /// <summary>
        /// regFound is set when a key holds the value. trim drops surrounding blanks and expand
        /// expands %VARIABLES%.
        /// </summary>
        public static string GetStringValue(CachedRegistryKey[] keys, string name, string defaultValue, ref bool regFound, bool trim, bool expand)
        {
            object value = Find(keys, name);
            if (value == null)
            {
                return defaultValue;
            }

            regFound = true;
            string s = value.ToString();
            if (trim)
            {
                s = s.Trim();
            }

            return expand ? Environment.ExpandEnvironmentVariables(s) : s;
        }
    }
}
