namespace Analytics
{
    /// <summary>A named value sent with a usage event.</summary>
    public class AnalyticsProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
