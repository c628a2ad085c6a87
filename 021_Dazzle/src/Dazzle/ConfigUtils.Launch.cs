using System;
using System.IO;

namespace Dazzle
{
    /// <summary>
    /// Launch lookups: resource ids, connection lease folders.
    /// </summary>
    public static partial class ConfigUtils
    {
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
    }
}
