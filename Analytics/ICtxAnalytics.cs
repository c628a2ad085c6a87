namespace Analytics
{
    /// <summary>
    /// Usage events of the program: a category, an action, a label and a value, optionally with
    /// named properties.
    /// </summary>
    public interface ICtxAnalytics
    {
        void LogEvent(string category, string action, string label, int value = 0);

        void LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] properties, int propertyCount, bool sendNow);
    }
}
