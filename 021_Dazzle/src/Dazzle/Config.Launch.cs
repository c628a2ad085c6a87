using System;
using System.IO;

namespace Dazzle
{
    /// <summary>
    /// Settings of launching resources: the session engine, the launch experience, persistent ICA,
    /// web content and Azure AD sign-on (values of Software\Obrotro\Dazzle).
    /// </summary>
    public static partial class Config
    {
        public const string SupportabilityLaunch = "[Launch]";
        public const string SupportabilityWebApps = "[WebApps]";

        /// <summary>
        /// Name of the store property that holds the store's authentication domain.
        /// </summary>
        public const string propertyAuthDomain = "AuthDomain";

        /// <summary>
        /// Azure AD sign-on values of the launch in progress, taken from its ICA file.
        /// </summary>
        public static string deviceId;
        public static string redirectUri;
        public static string clientId;

        /// <summary>
        /// The session engine program that ICA files are handed to (value ObrotroICAPath).
        /// </summary>
        public static string ObrotroICAPath => ReadString("ObrotroICAPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wfica"));

        /// <summary>
        /// How ICA files are launched (value ICALaunchMethod); None turns launching off.
        /// </summary>
        public static ICALaunchMethod ICALaunchMethod =>
            Enum.TryParse(ReadString("ICALaunchMethod", null), true, out ICALaunchMethod method) ? method : ICALaunchMethod.Engine;

        /// <summary>
        /// Where ICA files are written before they are handed over (value IcaFileCacheDirectory).
        /// </summary>
        public static string GetIcaFileCacheDirectory()
        {
            return ReadString("IcaFileCacheDirectory",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Dazzle", "IcaCache"));
        }

        /// <summary>
        /// Title suffix of the desktop viewer's windows ("Name - suffix").
        /// </summary>
        public static string DesktopViewerWindowName => ReadString("DesktopViewerWindowName", "Desktop Viewer");

        public static bool IsNewLaunchExpEnabled => ReadBool("NewLaunchExperienceEnabled", true);

        public static bool IsNewLaunchExperienceForSFEnabled => ReadBool("NewLaunchExperienceForSFEnabled", false);

        public static bool StopSpinnerPostLaunchComplete => ReadBool("StopSpinnerPostLaunchComplete", false);

        /// <summary>
        /// How long (milliseconds) a connection lease launch's progress UI follows its resolution.
        /// </summary>
        public static int ProgressUIDisplayTimeout => ReadInt("ProgressUIDisplayTimeout", 120000);

        public static bool SupportWorkspaceControl => ReadBool("SupportWorkspaceControl", false);

        public static bool WorkspaceControlReconnectionPromptEnabled => ReadBool("WorkspaceControlReconnectionPromptEnabled", false);

        public static bool PersistentICAEnabled => ReadBool("PersistentICAEnabled", false);

        /// <summary>
        /// The one application whose sessions are restarted when they end.
        /// </summary>
        public static string PersistICAConfiguredApp => ReadString("PersistICAConfiguredApp", string.Empty);

        public static int MaxRetryCountForPersistentICA => ReadInt("MaxRetryCountForPersistentICA", 3);

        public static bool AADSSOEnabled => ReadBool("AADSSOEnabled", false);

        /// <summary>
        /// Whether http(s) content is opened (value PublishSafeContent) and other content (value PublishUnsafeContent).
        /// </summary>
        public static bool PublishSafeContent => ReadBool("PublishSafeContent", true);

        public static bool PublishUnsafeContent => ReadBool("PublishUnsafeContent", false);

        public static bool IsLaunchCEBFromWSUIEnabled => ReadBool("LaunchCEBFromWSUIEnabled", false);
    }
}
