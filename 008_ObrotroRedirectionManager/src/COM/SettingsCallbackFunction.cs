namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Get is 0 and Set is 1 as native code sees them.
    /// </summary>
    public enum SettingsCallbackFunction
    {
        Get,
        Set
    }
}
