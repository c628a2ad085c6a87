using System;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.Install
{
    /// <summary>
    /// Registers and removes the program's per-user file type associations (HKCU\Software\Classes).
    /// </summary>
    public class Installer
    {
        public const string ClassesKey = @"Software\Classes";
        public const string FileExtsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts";

        /// <summary>
        /// Removes the extension's associations with progids that start with the prefix: the
        /// extension's default progid, its OpenWithProgids entries, and the user's choice in
        /// Explorer when it names such a progid. Associations with other progids are kept.
        /// </summary>
        public void RemoveFileTypeAssociationByPrefix(string extension, string prefix)
        {
            using (RegistryKey ext = Registry.CurrentUser.OpenSubKey(ClassesKey + @"\" + extension, true))
            {
                if (ext != null)
                {
                    if (ext.GetValue(string.Empty) is string progId && progId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.Install.Trace("Remove default association {0} -> {1}", extension, progId);
                        ext.DeleteValue(string.Empty, false);
                    }

                    using (RegistryKey openWith = ext.OpenSubKey("OpenWithProgids", true))
                    {
                        if (openWith != null)
                        {
                            foreach (string name in openWith.GetValueNames())
                            {
                                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    openWith.DeleteValue(name, false);
                                }
                            }
                        }
                    }
                }
            }

            string userChoice = FileExtsKey + @"\" + extension + @"\UserChoice";
            using (RegistryKey choice = Registry.CurrentUser.OpenSubKey(userChoice))
            {
                if (!(choice?.GetValue("ProgId") is string chosen) || !chosen.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            Tracer.Install.Trace("Unselect user choice for {0}", extension);
            Registry.CurrentUser.DeleteSubKeyTree(userChoice, false);
        }
    }
}
