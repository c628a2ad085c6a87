namespace Analytics
{
    /// <summary>
    /// An analytics event as it was logged.
    /// </summary>
    public class AnalyticsEvent
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public int Value { get; set; }
        public AnalyticsProperty[] Properties { get; set; }
    }
}
