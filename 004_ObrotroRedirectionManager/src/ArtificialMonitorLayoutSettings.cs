/*
 * Wraps a single ArtificialMonitorLayoutSettingsData value whose layout starts as
 * ArtificialMonitorLayout.OneMonitor. Get returns the stored value, and Set replaces it whole.
 */
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public class ArtificialMonitorLayoutSettings
    {
        ArtificialMonitorLayoutSettingsData _data; //the data structure to store 
        public ArtificialMonitorLayoutSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report EntryExit
            {
                _data.ArtificialMonitorLayout = ArtificialMonitorLayout.OneMonitor;
            }

        }

        public ArtificialMonitorLayoutSettingsData Get()
        {
            return _data;
        }

        /// <summary>
        /// No check is made, so whatever data is passed in is kept as given.
        /// </summary>
        public void Set(ArtificialMonitorLayoutSettingsData data)
        {
            _data = data;
        }
    }
}
