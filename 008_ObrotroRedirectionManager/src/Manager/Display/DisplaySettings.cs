/*
 * Holds one session's display settings as a single DisplaySettingsData value, which Get and Set
 * read and replace as a whole.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.Display
{
    public class DisplaySettings : COM.IDisplaySettings
    {
        private COM.DisplaySettingsData _data;

        /// <summary>
        /// DisplaySettings constructor
        /// </summary>
        public DisplaySettings()
        {
            using (MyTraceModule.TraceEntryExit())
            {
                // Only the display mode gets a starting value, ActualSize, and every other member
                // keeps its default until Set is called.
                _data.displayMode = DisplayMode.ActualSize;
            }
        }

        /// <summary>
        /// Returns a DisplaySettingsData object containing display settings data.
        /// </summary>
        public DisplaySettingsData Get()
        {
            return _data;
        }

        public void Set(DisplaySettingsData data)
        {
            _data = data;
        }
    }
}
