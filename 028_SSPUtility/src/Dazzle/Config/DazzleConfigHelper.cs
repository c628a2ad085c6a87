using System;
using Microsoft.Win32;

namespace Dazzle.Config
{
    /// <summary>
    /// Settings and SDKs of the data protection feature.
    /// </summary>
    public static class DazzleConfigHelper
    {
        public static readonly DataPSdk dataPSdk = new DataPSdk();

        /// <summary>
        /// Install folder of the data protection feature: value DataProtectionPath of
        /// HKLM\Software\Obrotro\Dazzle; null when it is not installed.
        /// </summary>
        public static string DataProtectionPath
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle", false))
                    {
                        return key?.GetValue("DataProtectionPath") as string;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
