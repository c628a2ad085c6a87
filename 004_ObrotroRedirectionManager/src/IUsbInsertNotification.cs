using System;


namespace Obrotro.RedirectionManager
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an implementation should dispose it.
    /// ShowInsertNotification reports whether the notice was actually shown.
    /// </summary>
    public interface IUsbInsertNotification : IDisposable
    {
        /// <summary>
        /// Initialize object with values
        /// </summary>
        void Initialize(uint sessionID, UsbManager usbManager, IntPtr ptrAppReceiverInstance, bool isDesktopViewerProcess);

        /// <summary>
        /// Show notification 
        /// </summary>
        /// <returns>True if we have shown the notification</returns>
        bool ShowInsertNotification();
    }
}
