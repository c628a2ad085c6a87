namespace Dazzle.Resources
{
    /// <summary>
    /// The program's common user-facing strings (CommonResource.resx), looked up in the current UI culture.
    /// </summary>
    public class CommonResource
    {
        private static global::System.Resources.ResourceManager resourceManager;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new global::System.Resources.ResourceManager("Dazzle.Resources.CommonResource", typeof(CommonResource).Assembly);
                }
                return resourceManager;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string CopyTextToClipBoard => ResourceManager.GetString("CopyTextToClipBoard", Culture);
        public static string DisabledPublishedContent => ResourceManager.GetString("DisabledPublishedContent", Culture);
        public static string LaunchBoxMoreInfo => ResourceManager.GetString("LaunchBoxMoreInfo", Culture);
        public static string LaunchProgressUI_CheckingDisconnectedSessions => ResourceManager.GetString("LaunchProgressUI_CheckingDisconnectedSessions", Culture);
        public static string LaunchProgressUI_ConnectionLeaseResolution => ResourceManager.GetString("LaunchProgressUI_ConnectionLeaseResolution", Culture);
        public static string LaunchProgressUI_FetchingInfo => ResourceManager.GetString("LaunchProgressUI_FetchingInfo", Culture);
        public static string LaunchProgressUI_IntermidiateICASessionError => ResourceManager.GetString("LaunchProgressUI_IntermidiateICASessionError", Culture);
        public static string LaunchProgressUI_ReLaunchingICASession => ResourceManager.GetString("LaunchProgressUI_ReLaunchingICASession", Culture);
        public static string LaunchProgressUI_ReLaunchingICASession_Reattempt => ResourceManager.GetString("LaunchProgressUI_ReLaunchingICASession_Reattempt", Culture);
        public static string LaunchProgressUI_RetrievingICAFile => ResourceManager.GetString("LaunchProgressUI_RetrievingICAFile", Culture);
        public static string LaunchProgressUI_SettingUp => ResourceManager.GetString("LaunchProgressUI_SettingUp", Culture);
        public static string LaunchProgressUI_Show_Contacting_store => ResourceManager.GetString("LaunchProgressUI_Show_Contacting_store", Culture);
        public static string LaunchProgressUI_Starting => ResourceManager.GetString("LaunchProgressUI_Starting", Culture);
        public static string StoreDisabledDueToGACS => ResourceManager.GetString("StoreDisabledDueToGACS", Culture);
        public static string WebToNativeMigrationBlockedMessage => ResourceManager.GetString("WebToNativeMigrationBlockedMessage", Culture);
        public static string WebToNativeMigrationBlockedTitle => ResourceManager.GetString("WebToNativeMigrationBlockedTitle", Culture);
        public static string WebToNativeMigrationFailureMessage => ResourceManager.GetString("WebToNativeMigrationFailureMessage", Culture);
        public static string WebToNativeMigrationFailureTitle => ResourceManager.GetString("WebToNativeMigrationFailureTitle", Culture);
        public static string WebToNativeMigrationTrustAccountMessage => ResourceManager.GetString("WebToNativeMigrationTrustAccountMessage", Culture);
        public static string WebToNativeMigrationTrustAccountTitle => ResourceManager.GetString("WebToNativeMigrationTrustAccountTitle", Culture);
    }
}
