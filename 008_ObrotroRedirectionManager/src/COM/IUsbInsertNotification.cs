using System;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Owners must dispose it; Initialize binds it to one session and USB manager.
    /// </summary>
    public interface IUsbInsertNotification : IDisposable
    {
        void Initialize(int sessionID, IUsbManager usbManager, IntPtr ptrAppReceiverInstance);

        bool ShowInsertNotification();
    }
}
