namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Holds the insertion policy for existing and newly plugged devices, with read-only flags.
    /// </summary>
    public interface IUsbSettings
    {
        UsbSettingsData Get();

        void Set(UsbSettingsData data);
    }
}
