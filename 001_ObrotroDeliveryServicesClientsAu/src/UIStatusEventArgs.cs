using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public delegate void UIStatusChangeDelegate(object sender, UIStatusEventArgs eventargs);

    /// <summary>
    /// A change of the AuthManager credential window, as reported by the status callback.
    /// </summary>
    public class UIStatusEventArgs : EventArgs
    {
        public UIStatusEventArgs(WindowStatus status, IntPtr windowHandle)
        {
            Status = status;
            WindowHandle = windowHandle;
        }

        public WindowStatus Status { get; }

        public IntPtr WindowHandle { get; }
    }
}
