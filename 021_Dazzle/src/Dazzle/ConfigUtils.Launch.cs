using System;
using System.IO;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// Launch lookups: brand name, a store's default logon point, resource ids, connection lease folders.
    /// </summary>
    public static partial class ConfigUtils
    {
        public static string GetBrandName()
        {
            return Config.ReadString("BrandName", "Dazzle");
        }

        /// <summary>
        /// Root of the connection lease folders (one per store and user: root\storeGuid\userGuid).
        /// </summary>
        public static string GetConnectionLeaseRootFolder()
        {
            return Config.ReadString("ConnectionLeaseRootFolder",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Dazzle", "ConnectionLeases"));
        }

        public static bool IsConnectionLeaseFolderForStoreAndUserPresent(string storeGuid, string userGuid)
        {
            if (string.IsNullOrEmpty(storeGuid) || string.IsNullOrEmpty(userGuid))
            {
                return false;
            }
            return Directory.Exists(Path.Combine(GetConnectionLeaseRootFolder(), storeGuid, userGuid));
        }

        /// <summary>
        /// The store's own id of a resource: a resource id "storeId.internalId" gives internalId.
        /// </summary>
        public static string GetInternalResourceId(string resourceId)
        {
            int dot = resourceId?.IndexOf('.') ?? -1;
            return dot >= 0 ? resourceId.Substring(dot + 1) : resourceId;
        }

        /// <summary>
        /// The default logon point (gateway) of the store with this service record id: value
        /// DefaultLogonPoint of the Sites subkey whose serviceRecordId matches; null when none.
        /// </summary>
        public static string GetDefaultLogonPointBySrIdFromRegistry(string serviceRecordId)
        {
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", false))
            {
                if (sites == null)
                {
                    return null;
                }
                foreach (string name in sites.GetSubKeyNames())
                {
                    using (RegistryKey site = sites.OpenSubKey(name, false))
                    {
                        if (string.Equals(site?.GetValue("serviceRecordId") as string, serviceRecordId, StringComparison.OrdinalIgnoreCase))
                        {
                            return site.GetValue("DefaultLogonPoint") as string;
                        }
                    }
                }
            }
            return null;
        }
    }
}
