/*
 * Plain pair of webcam and server name strings, copied by value.
 */
namespace Obrotro.RedirectionManager
{
    public struct WCSettingsData
    {
        public string DefWebCamName;
        public string ServerName;
    }
}
