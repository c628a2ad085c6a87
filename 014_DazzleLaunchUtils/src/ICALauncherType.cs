namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// How an ICA file reaches the engine: through the session manager (Ccm), or handed over
    /// as a file only (Broker: saving the file, or launches from the store browse command).
    /// </summary>
    public enum ICALauncherType
    {
        Ccm,
        Broker
    }
}
