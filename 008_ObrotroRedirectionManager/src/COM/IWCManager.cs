using System;

namespace Obrotro.RedirectionManager.COM
{
    public interface IWCManager
    {
        bool StoreSettings(IWCSettings settings);
        IWCSettings RetrieveSettings();
        /// <summary>
        /// This toggle is read and written separately from the WCSettingsData struct.
        /// </summary>
        bool GetBEffectEnable();
        void SetBEffectEnable(bool enable);
        void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction);
    }
}
