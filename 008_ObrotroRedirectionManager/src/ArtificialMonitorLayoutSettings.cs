/*
 * Holds one ArtificialMonitorLayoutSettingsData value. The constructor seeds it with the
 * single-monitor layout, Get returns it, and Set replaces it whole.
 */
using Obrotro.ICA.Common;
using Obrotro.ICA.Desktop.MonitorLayout;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public class ArtificialMonitorLayoutSettings
    {
        public ArtificialMonitorLayoutSettings()
        {
            using (Tracing.CreateTraceEntryExit())
            {
                _data.ArtificialMonitorLayout = ArtificialMonitorLayout.OneMonitor;
            }
        }

        public ArtificialMonitorLayoutSettingsData Get()
        {
            return _data;
        }

        public void Set(ArtificialMonitorLayoutSettingsData data)
        {
            _data = data;
        }

        private ArtificialMonitorLayoutSettingsData _data;
    }
}
