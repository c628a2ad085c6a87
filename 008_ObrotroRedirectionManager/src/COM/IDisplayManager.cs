using System;

namespace Obrotro.RedirectionManager.COM
{
    public interface IDisplayManager
    {
        bool StoreSettings(IDisplaySettings settings);

        IDisplaySettings RetrieveSettings();

        /// <summary>
        /// code selects whether the native pointer serves Get or Set.
        /// </summary>
        void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction);
    }
}
