namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// DefWebCamName and ServerName are read and written together.
    /// </summary>
    public interface IWCSettings
    {
        WCSettingsData Get();

        void Set(WCSettingsData data);
    }
}
