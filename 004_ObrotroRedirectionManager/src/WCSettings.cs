/*
 * Stores one webcam settings struct, seeded with placeholder text and replaced whole through Set.
 */
namespace Obrotro.RedirectionManager
{
    public class WCSettings
    {
        public WCSettings()
        {
            _data.ServerName += "default servername during construction";
            _data.DefWebCamName += "default web cam during construction";
        }

        WCSettingsData _data;

        /// <summary>
        /// Returns a copy, so callers must call Set to apply edits.
        /// </summary>
        public WCSettingsData Get()
        {
            return _data;
        }

        public void Set(WCSettingsData data)
        {
            _data = data;
        }
    }
}
