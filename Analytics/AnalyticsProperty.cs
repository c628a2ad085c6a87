namespace Analytics
{
    /// <summary>
    /// One name/value property of an analytics event.
    /// </summary>
    public class AnalyticsProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
