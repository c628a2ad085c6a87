/*
 * Declares storing and fetching access settings objects, and registering a callback code with a
 * native function pointer.
 */
using System;

namespace Obrotro.RedirectionManager.COM
{
    public interface IAccessManager
    {
        // STORE/RETRIEVE
        bool StoreSettings(IAccessSettings settings);
        IAccessSettings RetrieveSettings();

        // Callback registration
        void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction);
    }
}
