namespace Obrotro.RedirectionManager.COM
{
    public interface ILocalIMESettings
    {
        /// <summary>
        /// Returns the struct by value, and its string field is marshaled as a BSTR.
        /// </summary>
        LocalIMESettingsData Get();

        void Set(LocalIMESettingsData data);
    }
}
