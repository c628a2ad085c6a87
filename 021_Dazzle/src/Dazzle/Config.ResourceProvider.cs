using System;
using System.IO;

namespace Dazzle
{
    /// <summary>
    /// Settings of the stores' resource lists and their caches.
    /// </summary>
    public static partial class Config
    {
        public const string SupportabilityEnumeration = "[Enumeration]";

        /// <summary>
        /// The service record id that placeholder stores carry until their configuration is known.
        /// </summary>
        public const string dummySRID = "DummySRID";

        private static readonly string DazzleAppData =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Dazzle");

        /// <summary>
        /// Where each store's resource list is cached (value CacheDirectory).
        /// </summary>
        public static string CacheDirectory => ReadString("CacheDirectory", Path.Combine(DazzleAppData, "Cache"));

        /// <summary>
        /// Where the resources' icons are cached (value ImageCacheDir).
        /// </summary>
        public static string ImageCacheDir => ReadString("ImageCacheDir", Path.Combine(DazzleAppData, "Images"));

        /// <summary>
        /// Whether resource lists are kept off the disk (value DisableCacheOfResourceList).
        /// </summary>
        public static bool DisableCacheOfResourceList => ReadBool("DisableCacheOfResourceList", false);

        public static bool DisableOnlineModeForCloudAccount => ReadBool("DisableOnlineModeForCloudAccount", false);

        /// <summary>
        /// Whether icons are fetched as soon as a resource list arrives (value EagerFetchIcons).
        /// </summary>
        public static bool EagerFetchIcons => ReadBool("EagerFetchIcons", false);

        /// <summary>
        /// Whether resources the store disabled are listed (value ShowDisabledShortcuts); read
        /// again by ReInitRequiredConfigFlags.
        /// </summary>
        public static bool ShowDisabledShortcuts { get; private set; } = ReadBool("ShowDisabledShortcuts", false);

        public static void ReInitRequiredConfigFlags()
        {
            ShowDisabledShortcuts = ReadBool("ShowDisabledShortcuts", false);
        }

        /// <summary>
        /// HKCU path of the primary store's configuration key (value PrimaryStoreConfigRegistryKey); null when none.
        /// </summary>
        public static string PrimaryStoreConfigRegistryKey => ReadString("PrimaryStoreConfigRegistryKey", null);


        /// <summary>
        /// Whether connection leasing is on for this client (value ConnectionLeasingEnabled).
        /// </summary>
        public static bool ConnectionLeasingEnabled => ReadBool("ConnectionLeasingEnabled", false);
    }
}
