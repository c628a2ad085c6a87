/*
 * Declares the script-callable methods that exit the login web view and get or save a device ID.
 */
using System;

namespace AuthmanLite
{
    public interface IAuthmanLiteLoginBridge
    {
        void obrotroExitWebview(string stateContext);
        void getDeviceId(UInt64 callbackId);
        void saveDeviceId(UInt64 callbackId, string deviceId);
    }
}
