using System;

namespace Dazzle.Model.WebToNativeMigration
{
    /// <summary>
    /// Outcome of an account addition that the web-to-native migration asked for, by request id.
    /// </summary>
    public class WebToNativeAddAccountStatus : EventArgs
    {
        public string requestId;
        public bool isSuccess;
    }
}
