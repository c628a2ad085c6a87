namespace G11nSDK
{
    /// <summary>
    /// The user's own data formats ("dataFormats" of the UserPreferences value): .NET date and time
    /// patterns that replace the culture's short patterns when set.
    /// </summary>
    public class G11nUserPreferences
    {
        public string DateFormat { get; set; }

        public string TimeFormat { get; set; }
    }
}
