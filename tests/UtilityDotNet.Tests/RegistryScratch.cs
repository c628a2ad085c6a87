using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace TestSupport
{
    /// <summary>
    /// Writes registry values for one test and removes them afterwards, together with every key
    /// that the test left empty; values and keys that were there before are left alone.
    /// </summary>
    internal sealed class RegistryScratch : IDisposable
    {
        private readonly List<(RegistryKey Hive, string Path, string Name)> written = new List<(RegistryKey, string, string)>();

        public void Set(RegistryKey hive, string path, string name, object value)
        {
            using (RegistryKey key = hive.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
            written.Add((hive, path, name));
        }

        /// <summary>
        /// Marks a value the code under test writes, so that it is removed too.
        /// </summary>
        public void Track(RegistryKey hive, string path, string name) => written.Add((hive, path, name));

        public void Dispose()
        {
            foreach (var (hive, path, name) in written)
            {
                using (RegistryKey key = hive.OpenSubKey(path, true))
                {
                    key?.DeleteValue(name, false);
                }
            }

            foreach (var (hive, path, _) in written.OrderByDescending(w => w.Path.Length))
            {
                string current = path;
                while (current.Contains('\\'))
                {
                    using (RegistryKey key = hive.OpenSubKey(current))
                    {
                        if (key != null && (key.ValueCount > 0 || key.SubKeyCount > 0))
                            break;
                    }
                    hive.DeleteSubKey(current, false);
                    current = current.Substring(0, current.LastIndexOf('\\'));
                }
            }
        }
    }
}
