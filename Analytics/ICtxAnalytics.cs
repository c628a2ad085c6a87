namespace Analytics
{
    /// <summary>
    /// The program's usage analytics: events of a category, action and label, with an optional
    /// value and properties.
    /// </summary>
    public interface ICtxAnalytics
    {
        void LogEvent(string category, string action, string label, int value = 1);

        void LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] properties, int propertyCount, bool sendNow);
    }
}
