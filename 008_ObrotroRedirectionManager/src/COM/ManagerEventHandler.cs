namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Selects which native handler RegisterEventHandler binds; values count from 0.
    /// </summary>
    public enum ManagerEventHandler
    {
        OnStatusChanged,
        OnStopped,
        
    }
}
