namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Values count from 0 in declaration order, so reordering changes what native code receives.
    /// </summary>
    public enum InteropCallbackFunction
    {
        GetGlobalChannelNumber,
        CreateChannelComms,
        WaitForUIShowup,
        StartOrEndSeamlessModalMode,
        GetSessionMainWindow,
    }
}
