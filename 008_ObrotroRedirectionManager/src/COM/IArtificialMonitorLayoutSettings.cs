using System;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// The GUID and member order are fixed for native callers, and the data moves as one struct.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual),
     Guid("415EAFE4-C0FB-472D-B68A-FC0111C50755")]
    public interface IArtificialMonitorLayoutSettings
    {
        ArtificialMonitorLayoutSettingsData Get();

        void Set(ArtificialMonitorLayoutSettingsData data);
    }
}
