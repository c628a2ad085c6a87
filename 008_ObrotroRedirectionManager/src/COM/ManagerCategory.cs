namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Passed with a session id to pick a manager; values count from 0.
    /// </summary>
    public enum ManagerCategory
    {
        USB,
        Display,
        FileAccess,
        AudioAccess,
        TWAINAccess,
        WC,
        Input,
        LocalIME,
        ArtificialMonitorLayout
    }
}
