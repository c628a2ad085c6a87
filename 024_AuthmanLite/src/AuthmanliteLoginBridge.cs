using System.Runtime.InteropServices;

namespace AuthmanLite
{
    /// <summary>
    /// Exposed to page script through COM, so the public method names and parameter lists are what
    /// the script calls and must not be renamed.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanliteLoginBridge : IAuthmanLiteLoginBridge
    {
        private IAuthmanLiteController _parent;
        private Dazzle.Browsers.ICallsToJavascript _authmanliteView_comms;
        private Dazzle.BaseClassLibrary.Utility.IDeviceIdHelper _deviceIdHelper;

        public AuthmanliteLoginBridge(
            IAuthmanLiteController parent,
            Dazzle.Browsers.ICallsToJavascript authmanliteView_comms,
            Dazzle.BaseClassLibrary.Utility.IDeviceIdHelper deviceIdHelper)
        {
            _parent = parent;
            _authmanliteView_comms = authmanliteView_comms;
            _deviceIdHelper = deviceIdHelper;
        }

        /// <summary>
        /// Client side should use this function to exit idp webview instead of window.close() to help switch back to obrotro workspace.
        /// Otherwise it may result in multiple sessions.
        /// </summary>
        /// <param name="stateContext"></param>
        public void obrotroExitWebview(string stateContext)
        {
            // Routes the exit through the controller with ExitLoginWhenComplete rather than
            // letting the page close its own window.
            _parent.ExitLoginPage(stateContext, Dazzle.BaseClassLibrary.LoginPageAction.ExitLoginWhenComplete);
        }


        /// <summary>
        /// Get device ID stored in local storage of client side or generate a new Guid and store it in client side local storage.
        /// </summary>
        /// <param name="callbackId">callbackId passed in fetchWithCallback when calling web API</param>
        public void getDeviceId(ulong callbackId)
        {
            // May be null; the null is passed through to the script callback unchanged.
            string? device_id = _deviceIdHelper.FetchDeviceIdJson();
            // Answers on the callback named "ctxs_getDeviceId_complete", carrying the caller's
            // callbackId so the page can match the reply to its request.
            _authmanliteView_comms.invokeScriptAsync("ctxs_getDeviceId_complete", callbackId, device_id);
        }

        /// <summary>
        /// Save device Guid in client side local storage.
        /// </summary>
        /// <param name="callbackId">callbackId passed in fetchWithCallback when calling web API</param>
        /// <param name="deviceId">device id/Guid that will be saved in client side local storage.</param>
        public void saveDeviceId(ulong callbackId, string deviceId)
        {
            // Nothing is sent back to script here, so callbackId is never used and the page gets
            // no completion callback.
            _deviceIdHelper.StoreDeviceIdJson(deviceId);
        }
    }
}
