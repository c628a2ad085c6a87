namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Wraps one UsbDeviceData record, and Set replaces every field at once.
    /// </summary>
    public interface IUsbDevice
    {
        UsbDeviceData Get();

        void Set(UsbDeviceData data);
    }
}
