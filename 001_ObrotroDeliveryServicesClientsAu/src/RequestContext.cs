/*
 * Wraps one native request-context handle created by Connection.CreateRequestContext. Every method
 * except Dispose passes that handle to the matching native export and throws ConnectionException
 * on a non-zero result. Header and translated-URL buffers returned by the API are copied into
 * managed strings and then freed through their matching free call, even when copying throws. The
 * header block sent with a response is built here and freed after the call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// One authenticated request to a URL: Prepare2 signs in as needed, GetHeaders gives the
    /// headers to add to the HTTP request, and the response is reported back.
    /// </summary>
    public sealed class RequestContext : IDisposable
    {
        private uint handle;

        internal RequestContext(uint handle)
        {
            this.handle = handle;
        }

        public AuthenticationResult Prepare2()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_Prepare2(handle, out uint result), "Prepare2");
            return (AuthenticationResult)result;
        }

        public string[] GetHeaders()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GetHeaders(handle, out IntPtr headers), "GetHeaders");
            try
            {
                // A zero pointer, or a block that starts with its terminating empty string, yields
                // an empty array.
                return NativeStrings.ReadMultiString(headers);
            }
            finally
            {
                ObrotroAuthManagerSDK.ObrotroAuthManager_FreeHeaders(headers);
            }
        }

        public string GetTranslatedUrl()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GetTranslatedUrl(handle, out IntPtr url), "GetTranslatedUrl");
            try
            {
                // Returns null when the API gives no URL; Connection.GetTranslatedUrl calls this
                // only after Prepare2 has succeeded.
                return url == IntPtr.Zero ? null : Marshal.PtrToStringUni(url);
            }
            finally
            {
                ObrotroAuthManagerSDK.ObrotroAuthManager_FreeTranslatedUrl(url);
            }
        }

        public void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers)
        {
            // Null or empty header strings are left out of the block, because an empty string
            // would end the list early.
            IntPtr block = NativeStrings.AllocMultiString(headers);
            try
            {
                ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_ReportHttpResponse(handle, responseStatus, block), "ReportHttpResponse");
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        public void ReportHttpFailure(HttpFailureReason failReason)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_ReportHttpFailure(handle, (uint)failReason), "ReportHttpFailure");
        }

        public void SetReferenceUrl(string referenceUrl)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_SetReferenceUrl(handle, referenceUrl), "SetReferenceUrl");
        }

        public void Dispose()
        {
            if (handle != 0)
            {
                ObrotroAuthManagerSDK.ObrotroAuthManager_DestroyContext(handle);
                // Resetting to zero keeps a second Dispose from destroying the handle again.
                handle = 0;
            }
        }
    }
}
