using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dazzle.Install
{
    public static class InstallUtils
    {
        /// <summary>Names (value or progid prefix) by which the program marks the associations it made.</summary>
        public const string FTAChoiceValue = "DazzleFTAChoice";
        public const string ProgIdPrefix = "Dazzle";

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// The extensions (".xyz" keys of HKCU\Software\Classes) that carry one of the program's
        /// associations: the DazzleFTAChoice value, or a default or OpenWithProgids progid that
        /// starts with "Dazzle".
        /// </summary>
        public static IEnumerable<string> ScanRegistryForDefaultFTAs()
        {
            List<string> extensions = new List<string>();
            using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(Installer.ClassesKey))
            {
                if (classes == null)
                {
                    return extensions;
                }

                foreach (string name in classes.GetSubKeyNames())
                {
                    if (!name.StartsWith(".", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    using (RegistryKey ext = classes.OpenSubKey(name))
                    using (RegistryKey openWith = ext?.OpenSubKey("OpenWithProgids"))
                    {
                        if (ext == null)
                        {
                            continue;
                        }
                        bool ours = ext.GetValue(FTAChoiceValue) != null
                            || (ext.GetValue(string.Empty) is string progId && progId.StartsWith(ProgIdPrefix, StringComparison.OrdinalIgnoreCase))
                            || (openWith != null && Array.Exists(openWith.GetValueNames(), v => v.StartsWith(ProgIdPrefix, StringComparison.OrdinalIgnoreCase)));
                        if (ours)
                        {
                            extensions.Add(name);
                        }
                    }
                }
            }
            return extensions;
        }

        /// <summary>
        /// Tells the shell that file associations changed, so that it reloads them.
        /// </summary>
        public static void NotifyShellOfUpdate()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
