namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Like the input manager, it stores settings but takes no native callback registration.
    /// </summary>
    public interface ILocalIMEManager
    {
        bool StoreSettings(ILocalIMESettings settings);

        ILocalIMESettings RetrieveSettings();
    }
}
