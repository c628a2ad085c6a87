namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The supportability record of one session launch, handed through the launch and reconnect
    /// calls.
    /// </summary>
    public class SessionLaunchEvent
    {
    }
}
