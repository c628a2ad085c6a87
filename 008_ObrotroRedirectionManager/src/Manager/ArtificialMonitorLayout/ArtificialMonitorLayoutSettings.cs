/*
 * COM-visible holder for one ArtificialMonitorLayoutSettingsData record, whose layout starts as
 * OneMonitor. Get hands back the current record and Set replaces it whole. ClassInterfaceType.None
 * exposes it to COM only through IArtificialMonitorLayoutSettings.
 */
using System.Runtime.InteropServices;
using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout
{
    [Guid("A48D9E09-0C18-45F0-9852-E462336ADD56")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ArtificialMonitorLayoutSettings : IArtificialMonitorLayoutSettings
    {
        private ArtificialMonitorLayoutSettingsData _data;

        public ArtificialMonitorLayoutSettings()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();

            _data.ArtificialMonitorLayout = ArtificialMonitorLayout.OneMonitor;
        }

        public ArtificialMonitorLayoutSettingsData Get()
        {
            return _data;
        }

        public void Set(ArtificialMonitorLayoutSettingsData data)
        {
            _data = data;
        }
    }
}
