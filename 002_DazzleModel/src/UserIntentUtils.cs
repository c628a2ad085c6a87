namespace Dazzle.Model
{
    /// <summary>
    /// Informs if the intent is from background
    /// </summary>
    public static class UserIntentUtils
    {
        /// <summary>
        /// Informs if the intent is from foreground; otherwise background.
        /// </summary>
        /// <param name="intent"></param>
        /// <returns></returns>
        public static bool IsForeground(this UserIntent intent)
        {
            // This is an exclusion list, so any UserIntent value not named here, including one
            // added later, counts as foreground.
            return !(
                intent == (UserIntent.Background) ||
                intent == (UserIntent.Automation) ||
                intent == (UserIntent.Unknown) ||
                intent == (UserIntent.Logoff) ||
                intent == (UserIntent.BackgroundRefreshFTU)
                );
        }
    }
}
