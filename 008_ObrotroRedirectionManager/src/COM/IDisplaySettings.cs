namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Wraps DisplaySettingsData so callers read and replace it as a whole.
    /// </summary>
    public interface IDisplaySettings
    {
        DisplaySettingsData Get();

        void Set(DisplaySettingsData data);
    }
}
