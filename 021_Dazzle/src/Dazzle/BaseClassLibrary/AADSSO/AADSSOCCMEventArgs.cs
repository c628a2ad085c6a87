using System;

namespace Dazzle.BaseClassLibrary.AADSSO
{
    /// <summary>
    /// A session that is ready for its Azure AD sign-on information.
    /// </summary>
    public class AADSSOCCMEventArgs : EventArgs
    {
        public AADSSOCCMEventArgs(string azureDeviceId, int ccmSessionId)
        {
            AzureDeviceId = azureDeviceId;
            CcmSessionId = ccmSessionId;
        }

        public string AzureDeviceId { get; }

        public int CcmSessionId { get; }
    }
}
