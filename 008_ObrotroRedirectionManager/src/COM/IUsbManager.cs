using System;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Devices are always passed as IUsbDevice wrappers, never as raw structs.
    /// </summary>
    public interface IUsbManager
    {
        bool StoreSettings(IUsbSettings settings);

        IUsbSettings RetrieveSettings();

        IUsbDevice[] ListDevices();

        IUsbDevice[] GetInsertList();

        void SetInsertList(IUsbDevice[] devices);

        void AttachDevice(IUsbDevice device);

        void ReleaseDevice(IUsbDevice device);

        bool AreDevicesAttached();

        /// <summary>
        /// gUsb picks the redirection mode for that one device, matching UsbDeviceData.GUsbMode.
        /// </summary>
        void SetRedirectionMode(IUsbDevice device, bool gUsb);

        void RegisterUSBInsertNotification(IUsbInsertNotification iuin, IntPtr ptrAppReceiverInstance);

        void SendInsertList();
    }
}
