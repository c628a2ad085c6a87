using Microsoft.Win32;
using System;

namespace SSOnChecker
{
    /// <summary>
    /// Provides methods to check whether the "Windows Logon Options" group policy is enabled for MPR notifications on the system.
    /// This group policy is available on Windows 11 22H2 or later.
    /// </summary>
    internal static class MPRNotificationsChecker
    {
        /// <summary>
        /// Name of the registry key which group policies write to
        /// </summary>
        public const string EnableMprRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        /// <summary>
        /// Name of the DWORD registry value which controls if MPR notifications are enabled. Shown as "Allow retrieving the Network Welcome Message" in Local Group Policy Editor
        /// This is used on Windows 10 and 11 24H2 or later versions
        /// </summary>
        public const string EnableMprValueName = @"EnableMPR";
        /// <summary>
        /// Name of the DWORD registry value which controls if MPR notifications are enabled. Shown as "Windows Logon Options" in Local Group Policy Editor
        /// This is used only on Windows 11 Preview build 26100-23452 and 11 22H2 or later builds up to 26100.*
        /// </summary>
        public const string EnableMprNotificationsValueName = @"EnableMPRNotifications";
        /// <summary>
        /// Name of the CurrentVersion key to locate Windows build version.
        /// </summary>
        public const string CurrentVersionRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// Name of the UBR value (build revision minor version) to locate Windows build version.
        /// </summary>
        public const string UbrValueName = @"UBR";

        /// <summary>
        /// MPR notifications are enabled
        /// </summary>
        public const int ENABLED = 1;
        /// <summary>
        /// MPR notifications are disabled
        /// </summary>
        public const int DISABLED = 0;

        /// <summary>
        /// Minimum version of Windows 11 from which they are available
        /// </summary>
        public static readonly Version Windows11_22H2OrLater = new Version(10, 0, 22621, 0);
        /// <summary>
        /// Minimum build number of Windows 11 Preview build available. See comment in IsWindows11_24H2PreviewOrLater
        /// </summary>
        public static readonly Version Windows11_24H2PreviewOrLater = new Version(10, 0, 26100, 0);
        /// <summary>
        /// Minimum version of Windows 11 24H2 RTM version from which they are available
        /// </summary>
        public static readonly Version Windows11_24H2RTMOrLater = new Version(10, 0, 26100, 1742);

        // Version of the OS running now.
        private static Version windowsVersion = null;

        /// <summary>
        /// If not already computed, compute Windows version of the running OS running from Environment and registry and return the same. Else return the saved value
        /// </summary>
        /// <returns>Windows Version</returns>
        public static Version WindowsVersion
        {
            get
            {
                if (windowsVersion == null)
                {
                    windowsVersion = ComputeWindowsVersion();
                }

                return windowsVersion;
            }
        }

        /// <summary>
        /// Use the logic of ConstSource.GetOSVersion() to compute the build number of the running Windows OS.
        /// </summary>
        /// <returns>Windows Version</returns>
        private static Version ComputeWindowsVersion()
        {
            // Combines the Environment major, minor and build numbers with the registry UBR as the
            // revision. For example, 10.0.26100 with UBR 1742 gives 10.0.26100.1742.
            try
            {
                var environmentOSVersion = Environment.OSVersion.Version;
                // A missing UBR reads as 0, so the version compares as the base build.
                var ubr = Dependencies.Registry.GetValueOrDefault64(RegistryHive.LocalMachine, CurrentVersionRegistryKey, UbrValueName, 0);

                return new Version(environmentOSVersion.Major, environmentOSVersion.Minor, environmentOSVersion.Build, ubr);
            }
            catch
            {
                // Version(0,0) is below every threshold here, so failure counts as pre-22H2 and
                // MPR reports enabled.
                return new Version(0, 0); // Set to a lower version than all windows11 transitions so that the value is ignored
            }
        }

        /// <summary>
        /// Check if version is the RTM build for Windows11 24H2 or some future RTM version
        /// </summary>
        /// <returns>True if the current windows version is Win11 24H2 RTM or later</returns>
        public static bool IsWindows11_24H2RTMOrLater()
        {
            return WindowsVersion >= Windows11_24H2RTMOrLater;
        }

        /// <summary>
        /// Check if current version of Windows is after or is Win11 22H2
        /// </summary>
        /// <returns>True if the Windows version is Win11 22H2 or later</returns>
        public static bool IsWindows11_22H2OrLater()
        {
            return WindowsVersion >= Windows11_22H2OrLater;
        }

        /// <summary>
        /// Check if version is the preview build or later for Windows11. Note that this is used instead of a range check
        /// because we don't know how previewbreaking changes will be made in the future, ie 26200 and later versions may or may not maintain the changes we support today.
        /// We need to keep pre-25100 versions which were functional in the future in case the user has decided to uninstall the preview update and revert back to 22Hz2
        /// </summary>
        /// <returns>True if the Windows version is the preview for Win11 24H2 or later</returns>
        public static bool IsWindows11_24H2PreviewOrLater()
        {
            return WindowsVersion >= Windows11_24H2PreviewOrLater;
        }

        /// <summary>
        /// Return the MPR GPO to query for the current OS
        /// </summary>
        /// <returns>MPR GPO to query for the current OS version</returns>
        public static MprGpo GetApplicableMprGpo()
        {
            if (!IsWindows11_22H2OrLater())
            {
                return MprGpo.None;
            }

            if (IsWindows11_24H2RTMOrLater())
            {
                return MprGpo.Current;
            }

            return MprGpo.Legacy;
        }

        /// <summary>
        /// Check if the MPR notifications are enabled in the Windows OS. This setting is false if it was not set in the group policy
        /// </summary>
        /// <returns></returns>
        public static bool IsMprNotificationsEnabled()
        {
            if (!IsWindows11_22H2OrLater())
            {
                return true;
            }

            String valueName = IsWindows11_24H2RTMOrLater() ? EnableMprValueName : EnableMprNotificationsValueName;
            // A missing value defaults to disabled from build 26100 onward, including previews
            // below 26100.1742, and to enabled on earlier 22H2-era builds.
            int defaultValue = IsWindows11_24H2PreviewOrLater() ? DISABLED : ENABLED;

            return Dependencies.Registry.GetValueOrDefault64(RegistryHive.LocalMachine, EnableMprRegistryKey, valueName, defaultValue) != DISABLED;  // 0 = disabled, any other value = enabled.
        }
    }
}
