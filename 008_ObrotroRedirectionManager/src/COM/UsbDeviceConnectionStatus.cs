namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Unknown is 0, so a default UsbDeviceData reports Unknown status.
    /// </summary>
    public enum UsbDeviceConnectionStatus
    {
        Unknown,
        Local,
        Busy,
        ThisSession,
        OtherSession
    }
}
