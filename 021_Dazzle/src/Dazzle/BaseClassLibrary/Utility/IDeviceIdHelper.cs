/*
 * Reads and stores the sign-in device id as JSON text.
 */
namespace Dazzle.BaseClassLibrary.Utility
{
    public interface IDeviceIdHelper
    {
        string FetchDeviceIdJson();
        void StoreDeviceIdJson(string deviceIdJson);
    }
}
