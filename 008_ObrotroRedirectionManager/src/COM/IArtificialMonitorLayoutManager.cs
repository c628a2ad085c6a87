using System;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Native code binds to this GUID and to the member order, so changing either breaks existing
    /// callers.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual),
     Guid("21686F52-377B-4755-8CCD-2EA346906DEA")]
    public interface IArtificialMonitorLayoutManager
    {
        bool StoreSettings(IArtificialMonitorLayoutSettings settings);

        IArtificialMonitorLayoutSettings RetrieveSettings();

        void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction);
    }
}
