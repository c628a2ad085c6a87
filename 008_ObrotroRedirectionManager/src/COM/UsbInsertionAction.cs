namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Ignore is 0, so a default UsbSettingsData ignores both device groups.
    /// </summary>
    public enum UsbInsertionAction
    {
        Ignore,
        Always,
        Ask
    }
}
