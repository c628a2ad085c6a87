/*
 * String constants for the category, action and label arguments of usage events. The class is
 * partial: its other part adds the session launch category.
 */
namespace Analytics
{
    /// <summary>Categories, actions and labels of the usage events.</summary>
    public static partial class CtxAnalyticsConst
    {
        public const string CATEGORY_SESSION_FAILURE = "SessionFailure";
        public const string CATEGORY_HDX_SESSION = "HdxSession";
        public const string CATEGORY_STOREBROWSE = "StoreBrowse";
        public const string CATEGORY_WEB_TO_NATIVE_ACCOUNT = "WebToNativeAccount";

        public const string ACTION_ICALAUNCH_FAILURE = "IcaLaunchFailure";
        public const string ACTION_QUICK_LAUNCH = "QuickLaunch";
        public const string ACTION_STOREBROWSE_LAUNCH_CMD = "StoreBrowseLaunchCmd";
        public const string ACTION_ADD_ACCOUNT_FROM_WEB_TO_NATIVE = "AddAccountFromWebToNative";

        public const string LABEL_SILENT_SESSION_CONNECTED = "SilentSessionConnected";
        /// <summary>
        /// These five labels have short unprefixed values such as Added. The string sent with an
        /// event is the value, not the constant's name.
        /// </summary>
        public const string LABEL_WEB_TO_NATIVE_ACCOUNT_ADDED = "Added";
        public const string LABEL_WEB_TO_NATIVE_ACCOUNT_BLOCKED = "Blocked";
        public const string LABEL_WEB_TO_NATIVE_ACCOUNT_CANCELLED = "Cancelled";
        public const string LABEL_WEB_TO_NATIVE_ACCOUNT_FAILED = "Failed";
        public const string LABEL_WEB_TO_NATIVE_ACCOUNT_SWITCHED = "Switched";
    }
}
