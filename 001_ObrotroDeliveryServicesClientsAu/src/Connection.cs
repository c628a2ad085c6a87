/*
 * Wraps one native connection handle and sends its calls to the native exports, turning a non-zero
 * result into a ConnectionException through ConnectionException.Check. Request contexts and HTTP
 * requests are created from this handle but own handles of their own, which their callers dispose
 * separately. Strings and cookie arrays that the API returns are copied into managed values and
 * then handed back to the API to free. Cookies sent in are marshalled into a temporary unmanaged
 * block that is freed after the call. The status callback registered at creation raises
 * OnStatusChanged whenever the credential window changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// A named connection to the AuthManager service (ObrotroAuthManagerApi.dll).
    /// </summary>
    public sealed class Connection : IDisposable
    {
        /// <summary>
        /// Native layout of one cookie in the arrays passed to and from the API.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CookieStruct
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string Name;
            [MarshalAs(UnmanagedType.LPWStr)] public string Value;
            [MarshalAs(UnmanagedType.LPWStr)] public string Domain;
            [MarshalAs(UnmanagedType.LPWStr)] public string Path;
            /// <summary>
            /// The flags are shorts rather than bools, so each one has a fixed two-byte native size
            /// in the sequential layout.
            /// </summary>
            public short IsSecure;
            public short IsHttpOnly;
            public short IsSessionCookie;
            public int SameSite;
            public long Expiry;
        }

        /// <summary>
        /// Set by CreateConnection; Dispose resets it to zero so that a second Dispose does
        /// nothing.
        /// </summary>
        private uint handle;

        // Held for the life of the connection so the native side never calls a collected delegate.
        private readonly ObrotroAuthManagerSDK.StatusChangeCallback statusCallback;

        /// <summary>
        /// Raised from the native status callback, with this connection as sender and the reported
        /// window status and handle as arguments.
        /// </summary>
        public event UIStatusChangeDelegate OnStatusChanged;

        internal Connection(string connectionName)
        {
            statusCallback = StatusCallback;
            // The handle is filled only on success; a non-zero result throws from the constructor,
            // so no Connection exists that would need disposing.
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_CreateConnection(connectionName, statusCallback, IntPtr.Zero, out handle), "CreateConnection");
        }

        private void StatusCallback(uint connectionHandle, IntPtr callbackContext, uint currentStatus, int windowHandle)
        {
            // The window handle arrives as a 32-bit int and is widened into an IntPtr; with no
            // subscribers the callback does nothing.
            OnStatusChanged?.Invoke(this, new UIStatusEventArgs((WindowStatus)currentStatus, new IntPtr(windowHandle)));
        }

        public RequestContext CreateRequestContext(string url, AuthenticationFlags authenticationFlags)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_CreateRequestContext(handle, url, (uint)authenticationFlags, out uint context), "CreateRequestContext");
            // The returned context owns the new native context handle, and the caller must dispose
            // it.
            return new RequestContext(context);
        }

        public IAMHttpRequest CreateAMHttpRequest()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_CreateAMHttpRequest(handle, out uint request), "CreateAMHttpRequest");
            return new AMHttpRequest(request);
        }

        public void CancelAllCalls()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_CancelAllCalls(handle), "CancelAllCalls");
        }

        public void ClearAllCredentials()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_ClearAllCredentials(handle), "ClearAllCredentials");
        }

        public void LogOff()
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_LogOff(handle), "LogOff");
        }

        public void LogOffAuthService(string tokenServiceUrl)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_LogOffAuthService(handle, tokenServiceUrl), "LogOffAuthService");
        }

        public LogonStatus GetLogonStatus(string tokenServiceUrl)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GetLogonStatus(handle, tokenServiceUrl, out uint status), "GetLogonStatus");
            return (LogonStatus)status;
        }

        public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GenerateTrampolineUrl(handle, serviceUrl, (uint)authenticationFlags, optionalReferenceUrl, out IntPtr url, out uint result), "GenerateTrampolineUrl");
            string trampoline = NativeStrings.TakeString(url);
            // When the API returns no string, outTrampolineUrl keeps whatever the caller passed
            // in; the result is returned even when it is not Succeeded.
            if (trampoline != null)
            {
                outTrampolineUrl = trampoline;
            }

            return (AuthenticationResult)result;
        }

        /// <summary>
        /// Prepares a request context for the service URL and reads the URL the service translates
        /// it to.
        /// </summary>
        public AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags, out string outTranslatedUrl)
        {
            using (RequestContext context = CreateRequestContext(serviceUrl, authenticationFlags))
            {
                AuthenticationResult result = context.Prepare2();
                // The translated URL is read only after a successful Prepare2, and an empty string
                // is returned otherwise; the using block disposes the context on both paths.
                outTranslatedUrl = result == AuthenticationResult.Succeeded ? context.GetTranslatedUrl() : string.Empty;
                return result;
            }
        }

        public void GetSessionCookie(string url, ref string sessionCookie)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GetSessionCookie(handle, url, out IntPtr cookie), "GetSessionCookie");
            // A null native pointer becomes an empty string, so callers never receive null here.
            sessionCookie = NativeStrings.TakeString(cookie) ?? string.Empty;
        }

        public List<CookieStruct> GetCookiesForDomain(string domain)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_GetCookiesForDomain(handle, domain, out IntPtr cookies, out uint count), "GetCookiesForDomain");
            var result = new List<CookieStruct>();
            try
            {
                int size = Marshal.SizeOf(typeof(CookieStruct));
                for (int i = 0; i < count; i++)
                {
                    // Entries are read at consecutive offsets of the marshalled struct size. For
                    // example, with count 3 and size S they sit at cookies, cookies+S and
                    // cookies+2S.
                    result.Add((CookieStruct)Marshal.PtrToStructure(cookies + i * size, typeof(CookieStruct)));
                }
            }
            finally
            {
                // Runs even when copying throws. PtrToStructure has already made managed copies of
                // the strings, so freeing the native array afterwards leaves the returned list
                // intact.
                ObrotroAuthManagerSDK.ObrotroAuthManager_FreeAMCookieArray(cookies, count);
            }

            return result;
        }

        public void AddCookies(List<CookieStruct> cookies)
        {
            int size = Marshal.SizeOf(typeof(CookieStruct));
            // At least one struct's worth is allocated, so an empty list still passes a valid
            // pointer, together with a count of 0.
            IntPtr block = Marshal.AllocHGlobal(Math.Max(1, cookies.Count) * size);
            try
            {
                for (int i = 0; i < cookies.Count; i++)
                {
                    // fDeleteOld is false because the block is fresh and holds no earlier strings
                    // to free.
                    Marshal.StructureToPtr(cookies[i], block + i * size, false);
                }

                ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_AddCookies(handle, block, (uint)cookies.Count), "AddCookies");
            }
            finally
            {
                for (int i = 0; i < cookies.Count; i++)
                {
                    // StructureToPtr allocated native copies of each entry's four strings;
                    // DestroyStructure frees them before the block itself is freed.
                    Marshal.DestroyStructure(block + i * size, typeof(CookieStruct));
                }

                Marshal.FreeHGlobal(block);
            }
        }

        public void SetClientWindow(IntPtr windowHandle)
        {
            ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_SetClientWindow(handle, windowHandle), "SetClientWindow");
        }

        public void Dispose()
        {
            if (handle != 0)
            {
                // No result check is made here, so Dispose never throws a ConnectionException.
                ObrotroAuthManagerSDK.ObrotroAuthManager_DestroyConnection(handle);
                handle = 0;
            }
        }
    }
}
