using System;

namespace Dazzle.BaseClassLibrary.AADSSO
{
    /// <summary>
    /// The authorization code the browser's Azure AD OAuth handler received.
    /// </summary>
    public class AADSSOAuthCodeEventArgs : EventArgs
    {
        public AADSSOAuthCodeEventArgs(string authCode)
        {
            this.authCode = authCode;
        }

        public string authCode;
    }
}
