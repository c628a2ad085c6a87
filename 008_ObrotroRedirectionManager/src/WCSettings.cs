/*
 * Wraps one WCSettingsData value. The constructor appends placeholder text to ServerName and
 * DefWebCamName, Get returns the value, and Set replaces it.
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

        public WCSettingsData Get()
        {
            return _data;
        }

        public void Set(WCSettingsData data)
        {
            _data = data;
        }

        private WCSettingsData _data;
    }
}
