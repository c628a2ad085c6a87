/*
 * Program-side contract for an authentication-manager connection. It mirrors Connection's calls
 * with a few differences: its own request-context type, a display name on context creation, a
 * boolean logon check in place of a status enum, and cookie lists of a class-library cookie type
 * in place of the native struct.
 */
using System;
using System.Collections.Generic;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// A connection to AuthManager as the program uses it; the traced, lazy and auto-reconnecting
    /// wrappers all hand one out.
    /// </summary>
    public interface IAuthManagerConnection : IDisposable
    {
        event UIStatusChangeDelegate StatusChanged;

        IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags);

        void ClearAllCredentials();

        void LogOff();

        void LogOffAuthService(string authTokenServiceUrl);

        /// <summary>
        /// Boolean form of the logon check for the given token service URL; how logon statuses map
        /// to true and false is left to the implementation.
        /// </summary>
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl);

        AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags, out string outTranslatedUrl);

        void CancelAllCalls();

        IAMHttpRequest CreateAMHttpRequest();

        void SetClientWindow(IntPtr windowHandle);

        void GetSessionCookie(string url, ref string sessionCookie);

        List<BaseClassLibrary.Net.Cookie> GetCookiesForDomain(string domain);

        void AddCookies(List<BaseClassLibrary.Net.Cookie> cookies);
    }
}
