/*
 * Wraps one ArtificialMonitorLayoutSettingsData value for COM callers: the constructor sets its
 * layout to OneMonitor, and Get and Set exchange the whole value.
 */
namespace Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout
{
    using System.Runtime.InteropServices;
    using Obrotro.RedirectionManager.COM;
    using Obrotro.Diagnostics.Tracing;

    [Guid("A48D9E09-0C18-45F0-9852-E462336ADD56"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class ArtificialMonitorLayoutSettings : IArtificialMonitorLayoutSettings
    {
        private ArtificialMonitorLayoutSettingsData _data;

        public ArtificialMonitorLayoutSettings()
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            // A new instance reports OneMonitor until Set replaces the data.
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
