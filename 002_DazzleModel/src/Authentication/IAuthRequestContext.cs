/*
 * Mirrors RequestContext's methods, with Prepare in place of Prepare2, so callers work with an
 * authentication context without depending on the native wrapper type.
 */
using System;
using System.Collections.Generic;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// The authentication of the requests to one URL.
    /// </summary>
    public interface IAuthRequestContext : IDisposable
    {
        string[] GetHeaders();

        string GetTranslatedUrl();

        AuthenticationResult Prepare();

        void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers);

        void ReportHttpFailure(HttpFailureReason failReason);

        void SetReferenceUrl(string referenceurl);
    }
}
