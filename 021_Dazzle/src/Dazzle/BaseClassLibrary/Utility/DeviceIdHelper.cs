using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Keeps the sign-in page's device id (the JSON the page stores) in the user's registry, so it
    /// survives the page's own storage being cleared. Null until the page stores one.
    /// </summary>
    public class DeviceIdHelper : IDeviceIdHelper
    {
        public const string KeyPath = @"Software\Obrotro\Dazzle\AuthManLite";
        public const string ValueName = "DeviceId";

        public string FetchDeviceIdJson()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(ValueName) as string;
            }
        }

        public void StoreDeviceIdJson(string deviceIdJson)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, deviceIdJson ?? string.Empty);
            }
        }
    }
}
