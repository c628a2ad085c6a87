/*
 * Holds one DisplaySettingsData value, starting with its display mode set to ActualSize, and
 * exposes it through Get and Set.
 */
namespace Obrotro.RedirectionManager
{
    public class DisplaySettings
    {
        DisplaySettingsData _data;

        public DisplaySettings()
        {
            this._data.displayMode = DisplayMode.ActualSize;
        }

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
