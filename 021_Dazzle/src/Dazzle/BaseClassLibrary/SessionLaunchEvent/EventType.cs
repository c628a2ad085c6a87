namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// Which point of a launch step a session launch event reports.
    /// </summary>
    public enum EventType
    {
        EventStart,
        EventEnd,
        EventError,
        Failure
    }
}
