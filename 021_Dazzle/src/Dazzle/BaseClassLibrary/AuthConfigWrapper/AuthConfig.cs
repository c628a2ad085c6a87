using System;
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.AuthConfigWrapper
{
    /// <summary>
    /// Sign-in settings an administrator sets for stores.
    /// </summary>
    public static class AuthConfig
    {
        public const string AuthManagerKeyPath = @"Software\Obrotro\AuthManager";
        public const string IWAEnabledStoresValue = "IWAEnabledStores";

        /// <summary>
        /// Integrated Windows authentication is on for a store when the machine policy lists the
        /// store's host (or "*") in IWAEnabledStores.
        /// </summary>
        public static bool CheckIsIWAEnabledForStore(string storeUrl)
        {
            var host = new Uri(storeUrl).Host;
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AuthManagerKeyPath))
            {
                var stores = key?.GetValue(IWAEnabledStoresValue) as string[] ?? new string[0];
                foreach (var store in stores)
                {
                    if (store == "*" || string.Equals(store, host, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
