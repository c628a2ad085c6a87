using System.Collections.Generic;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    public static partial class Installer
    {
        /// <summary>Where installed apps are registered (HKCU), one subkey each.</summary>
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The store apps installed for the user: the HKCU uninstall entries that carry an
        /// ObrotroId value (the resource they were installed from), read afresh on each call.
        /// </summary>
        public static IEnumerable<InstalledApp> InstalledApps
        {
            get
            {
                var apps = new List<InstalledApp>();
                using (RegistryKey uninstall = Registry.CurrentUser.OpenSubKey(UninstallKey, false))
                {
                    foreach (string name in uninstall?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey app = uninstall.OpenSubKey(name, false))
                        {
                            if (app?.GetValue("ObrotroId") is string obrotroId)
                            {
                                apps.Add(new InstalledApp
                                {
                                    ObrotroId = obrotroId,
                                    DisplayName = app.GetValue("DisplayName") as string,
                                    CTX_DisplayName = app.GetValue("CTX_DisplayName") as string,
                                    DisplayIcon = app.GetValue("DisplayIcon") as string
                                });
                            }
                        }
                    }
                }
                return apps;
            }
        }
    }
}
