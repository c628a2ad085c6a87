using System;

namespace Obrotro.RedirectionManager.COM
{
    public interface IManager
    {
        bool IsActive();
        /// <summary>
        /// code chooses which event, status change or stop, the native pointer handles.
        /// </summary>
        void RegisterEventHandler(ManagerEventHandler code, IntPtr ptrNativeFunction);
    }
}
