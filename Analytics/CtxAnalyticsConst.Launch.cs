namespace Analytics
{
    public static partial class CtxAnalyticsConst
    {
        /// <summary>Category of the session launch steps (SessionLaunchEvent).</summary>
        public const string CATEGORY_SESSION_LAUNCH = "SessionLaunch";
    }
}
