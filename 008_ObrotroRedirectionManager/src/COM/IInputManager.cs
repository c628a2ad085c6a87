namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Only stores and retrieves settings; it takes no native callback registration.
    /// </summary>
    public interface IInputManager
    {
        bool StoreSettings(IInputSettings settings);

        IInputSettings RetrieveSettings();
    }
}
