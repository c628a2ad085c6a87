using System;
using System.IO;

namespace Dazzle
{
    /// <summary>
    /// Settings of the folders the program keeps its data in (which the cleanup removes), and the
    /// switches the cleanup reads.
    /// </summary>
    public static partial class Config
    {
        private static readonly string SelfServiceRoaming =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotro", "SelfService");

        /// <summary>
        /// The per-user data folder of the self-service program (value SelfServiceAppDataFolder); its
        /// Program Files subfolder holds a per-user install and is kept by the cleanup.
        /// </summary>
        public static string SelfServiceAppDataFolder => ReadString("SelfServiceAppDataFolder",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "SelfService"));

        /// <summary>
        /// The store folder: the apps' stub programs and the stores' backup files (value AnthemStoreDirectory).
        /// </summary>
        public static string AnthemStoreDirectory => ReadString("AnthemStoreDirectory", SelfServiceRoaming);

        /// <summary>
        /// The folder of the stub programs that all apps share (value CommonStubDirectory).
        /// </summary>
        public static string CommonStubDirectory => ReadString("CommonStubDirectory", Path.Combine(SelfServiceRoaming, "Stubs"));

        /// <summary>
        /// The program's install folder (value InstallDir), by default the folder it runs from.
        /// </summary>
        public static string AnthemInstallDirectory => ReadString("InstallDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));

        /// <summary>
        /// Where the batch files of the apps' launches are written (value BatchFileDir).
        /// </summary>
        public static string BatchFileDir => ReadString("BatchFileDir", Path.Combine(DazzleAppData, "BatchFiles"));

        /// <summary>
        /// Where the stores' raw answers are cached (value RawCacheDir).
        /// </summary>
        public static string RawCacheDir => ReadString("RawCacheDir", Path.Combine(DazzleAppData, "RawCache"));

        /// <summary>
        /// The program's temporary folder (value TempDirectory).
        /// </summary>
        public static string TempDirectory => ReadString("TempDirectory", Path.Combine(DazzleAppData, "Temp"));

        /// <summary>
        /// Whether desktop shortcuts are looked for only at the top of the desktop folder (value
        /// FetchDesktopShortcutsInTopDirectoryOnly, default on).
        /// </summary>
        public static bool FetchDesktopShortcutsInTopDirectoryOnly => ReadBool("FetchDesktopShortcutsInTopDirectoryOnly", true);

        /// <summary>
        /// Whether installs and uninstalls are reported to the configuration manager (value
        /// ConfigMgrSupportEnabled); the cleanup turns it off before it uninstalls the apps.
        /// </summary>
        public static bool ConfigMgrSupportEnabled { get; set; } = ReadBool("ConfigMgrSupportEnabled", false);

        /// <summary>
        /// Whether the program talks to the session recording agent over its pipe (value IsCwaToSraIpcEnabled).
        /// </summary>
        public static bool IsCwaToSraIpcEnabled => ReadBool("IsCwaToSraIpcEnabled", false);

        /// <summary>
        /// Whether session recording is known for cloud stores (value IsCwaToSraCloudStoreEnabled).
        /// </summary>
        public static bool IsCwaToSraCloudStoreEnabled => ReadBool("IsCwaToSraCloudStoreEnabled", false);
    }
}
