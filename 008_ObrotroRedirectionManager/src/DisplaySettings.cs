/*
 * Wraps one DisplaySettingsData value whose displayMode starts as ActualSize. Get returns the
 * value and Set replaces it.
 */
namespace Obrotro.RedirectionManager
{
    public class DisplaySettings
    {
        public DisplaySettings()
        {
            _data.displayMode = DisplayMode.ActualSize;
        }

        public DisplaySettingsData Get()
        {
            return _data;
        }

        public void Set(DisplaySettingsData data)
        {
            _data = data;
        }

        private DisplaySettingsData _data;
    }
}
