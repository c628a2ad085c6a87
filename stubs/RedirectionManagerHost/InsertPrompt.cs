// Stand-in for the session engine: its USB insertion prompt (IUsbInsertNotification), which the engine
// hands to the USB manager. Shown when the manager reports newly plugged devices; the user's answers
// come back through the manager's SetInsertList and SendInsertList ("usb answer" in the console).
using System;
using System.Linq;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Usb;

namespace RedirectionManagerHost
{
    public sealed class InsertPrompt : IUsbInsertNotification
    {
        readonly Action<string> log;
        IUsbManager manager;

        public InsertPrompt(Action<string> log)
        {
            this.log = log;
        }

        public int Shown { get; private set; }

        public void Initialize(int sessionID, IUsbManager usbManager, IntPtr ptrAppReceiverInstance)
        {
            manager = usbManager;
        }

        public bool ShowInsertNotification()
        {
            IUsbDevice[] devices = manager.GetInsertList();
            if (devices == null || devices.Length == 0)
            {
                return false;
            }

            Shown++;
            log("USB prompt: connect " + string.Join(", ", devices.Cast<UsbDevice>().Select(d => $"{d.DisplayName} ({d.DeviceId})")) + "? (usb answer <id> yes|no..., usb send)");
            return true;
        }

        public void Dispose()
        {
            manager = null;
        }
    }
}
