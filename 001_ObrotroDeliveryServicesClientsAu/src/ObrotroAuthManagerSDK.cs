/*
 * Declares the managed signatures through which .NET code calls into the native
 * ObrotroAuthManagerApi.dll, and through which that DLL calls back into managed code via
 * StatusChangeCallback. The class keeps no state of its own. Everything lives behind the uint
 * handles the native side writes out: a connection handle feeds request contexts, VPN auth
 * contexts and HTTP request handles. Strings go in as UTF-16 copies that last only for one call.
 * Native results come back as raw IntPtr values that the marshaller neither copies nor frees. The
 * DLL is loaded on the first call to any of these methods, so a missing file shows up there as a
 * DllNotFoundException.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Static P/Invoke declarations for ObrotroAuthManagerApi.dll. Every entry point returns a
    /// uint result code, and callers must check it before using any out value. Every import uses
    /// Cdecl, so each must keep matching the native exports.
    /// </summary>
    public class ObrotroAuthManagerSDK
    {
        /// <summary>
        /// The native side invokes this delegate as a Cdecl function pointer. The marshaller keeps
        /// the delegate passed to CreateConnection alive only for the length of that call. The
        /// caller must therefore hold a reference to the same instance for as long as the
        /// connection can still raise status changes, or the garbage collector may reclaim it while
        /// native code still holds the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StatusChangeCallback(uint handle, IntPtr callbackContext, uint currentStatus, int windowHandle);

        /// <summary>
        /// Takes no arguments and gives back only a result code. Nothing in this class records
        /// whether it has run, so pairing it with Uninitialize is up to the caller. A name that
        /// does not match a native export fails with EntryPointNotFoundException on the first call,
        /// not at load time.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_Initialize();

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_Uninitialize();

        /// <summary>
        /// The connection name is copied to a null-terminated UTF-16 buffer that exists only during
        /// the call. The uint written to connectionHandle is what the connection-scoped methods
        /// below take as their first argument. statusCallbackContext is handed to native code as a
        /// raw pointer, and nothing here ties its lifetime to the connection.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_CreateConnection([MarshalAs(UnmanagedType.LPWStr)] string connectionName, StatusChangeCallback statusCallbackFunction, IntPtr statusCallbackContext, out uint connectionHandle);

        /// <summary>
        /// Needs a connectionHandle of the kind CreateConnection writes out. It returns a separate
        /// requestContextHandle, which is the first argument of DestroyContext, Prepare, Prepare2,
        /// GetHeaders, GetTranslatedUrl, ReportHttpResponse, ReportHttpFailure and SetReferenceUrl.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_CreateRequestContext(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string url, uint authenticationFlags, out uint requestContextHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DestroyConnection(uint connectionHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_ClearAllCredentials(uint connectionHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_CancelAllCalls(uint connectionHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_LogOff(uint connectionHandle);
        
        /// <summary>
        /// gatewayInfo is passed through as a raw pointer with no marshalling. The caller has to
        /// build whatever native layout it points to and keep that memory valid for the whole call.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_LogOffGateway(uint connectionHandle, IntPtr gatewayInfo);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_LogOffAuthService(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string tokenServiceUrl);

        /// <summary>
        /// The logon status is only meaningful when the returned code reports success. On other
        /// codes outLogonStatus holds whatever the native side left in it, or zero if it wrote
        /// nothing.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetLogonStatus(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string tokenServiceUrl, out uint outLogonStatus);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DestroyContext(uint requestContextHandle);

        /// <summary>
        /// Unlike Prepare2 below, this overload also takes a challenges pointer. The pointer is
        /// passed as is, so its layout and lifetime belong to the caller.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_Prepare(uint requestContextHandle, IntPtr challenges, out uint authenticationResult);

        /// <summary>
        /// The IntPtr written to headers points at native memory. The marshaller does not read,
        /// copy or free it, so reading it into managed form and releasing it are separate steps the
        /// caller must take.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetHeaders(uint requestContextHandle, out IntPtr headers);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeHeaders(IntPtr headers);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetTranslatedUrl(uint requestContextHandle, out IntPtr translatedUrl);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeTranslatedUrl(IntPtr translatedUrl);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_Prepare2(uint requestContextHandle, out uint authenticationResult);

        /// <summary>
        /// The headers pointer goes to native code unchanged, and the HTTP status travels as a
        /// plain uint. A status such as 401 reaches the native side as the number 401, with no
        /// managed conversion on the way.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_ReportHttpResponse(uint requestContextHandle, uint httpStatus, IntPtr headers);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_ReportHttpFailure(uint requestContextHandle, uint failureReason);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetReferenceUrl(uint requestContextHandle, [MarshalAs(UnmanagedType.LPWStr)] string referenceUrl);
        
        /// <summary>
        /// Returns its own vpnAuthContextHandle. That handle, not the connection handle, is the
        /// first argument of DestroyVpnAuthContext and GetVpnAuthorizationInfo.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_CreateVpnAuthContext(uint connectionHandle, IntPtr gatewayInfo, uint flags, out uint vpnAuthContextHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DestroyVpnAuthContext(uint vpnAuthContextHandle);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetVpnAuthorizationInfo(uint vpnAuthContextHandle, out IntPtr vpnAuthorizationInfo);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeVpnAuthorizationInfo(IntPtr vpnAuthorizationInfo);

        /// <summary>
        /// Produces two outputs: a string pointer in trampolineUrl and a separate
        /// authenticationResult. The caller has to check both the returned code and
        /// authenticationResult before reading the pointer. A null optionalReferenceUrl is
        /// marshalled as a null pointer.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GenerateTrampolineUrl(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string serviceUrl, uint authenticationFlags, [MarshalAs(UnmanagedType.LPWStr)] string optionalReferenceUrl, out IntPtr trampolineUrl, out uint authenticationResult);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeString(IntPtr str);

        /// <summary>
        /// Needs no handle, so it can be called without any connection.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetApiLevel(out uint level);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetVersion(uint connectionHandle, out IntPtr version);

        /// <summary>
        /// windowId is pointer-sized, so it carries a full native window handle on both 32-bit and
        /// 64-bit processes.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetClientWindow(uint connectionHandle, IntPtr windowId);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DetermineServerType(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string serverUrl, out IntPtr outServerInfo);

        /// <summary>
        /// Writes two outputs, like GenerateTrampolineUrl. outDiscoveryData is a raw native pointer
        /// whose layout this class does not describe.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_RetrieveGatewayDiscoveryData(uint connectionHandle, IntPtr gatewayInfo, uint authenticationFlags, out IntPtr outDiscoveryData, out uint outAuthenticationResult);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetAuthEpoch(uint connectionHandle, out uint epoch);
        
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetSessionCookie(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string Url, out IntPtr SessionCookie);

        /// <summary>
        /// cookiesPtr and cookieCount come back as a pair. FreeAMCookieArray takes both back, so
        /// the count from this call must be kept with the pointer; passing a different count there
        /// would not match the array it describes.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetCookiesForDomain(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string domain, out IntPtr cookiesPtr, out uint cookieCount);
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeAMCookieArray(IntPtr cookiesPtr, uint cookieCount);
        /// <summary>
        /// Takes a caller-supplied pointer and count. The memory must stay valid for the whole call
        /// and hold at least cookieCount elements in the layout the native side expects.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_AddCookies(uint connectionHandle, IntPtr cookiesPtr, uint cookieCount);

        /// <summary>
        /// Returns an httpHandle separate from the connection handle. The SetRequest,
        /// AddRequestHeader, SetRequestData, SendRequestAndReceiveResponse, GetResponse,
        /// GetSecondaryToken, ReadResponseBodyStream and DestroyAMHttpRequest methods take this
        /// handle, not the connection handle.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_CreateAMHttpRequest(uint connectionHandle, out uint httpHandle);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestMethod(uint httpHandle, [MarshalAs(UnmanagedType.LPWStr)] string method);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestUrl(uint httpHandle, [MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestReferenceUrl(uint httpHandle, [MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestAuthenticationFlags(uint httpHandle, uint authenticationFlags);

        /// <summary>
        /// The timeout is a plain uint of seconds, so a value of 30 reaches native code unchanged
        /// as 30.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestTimeoutSeconds(uint httpHandle, uint timeoutSeconds);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestUserAgentSuffix(uint httpHandle, [MarshalAs(UnmanagedType.LPWStr)] string userAgentSuffix);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_AddRequestHeader(uint httpHandle, [MarshalAs(UnmanagedType.LPWStr)] string header);

        /// <summary>
        /// A byte array is pinned and passed as a pointer to its first element only for the
        /// duration of the call. numberOfBytesToSend is not taken from the array's Length, so the
        /// caller must keep it no larger than the array. For example, sending the first 100 bytes
        /// of a 512-byte buffer means passing 100.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SetRequestData(uint httpHandle, byte[] pBufferToSend, uint numberOfBytesToSend);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_SendRequestAndReceiveResponse(uint httpHandle);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetResponseStatusCode(uint httpHandle, out uint outStatusCode);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetResponseReasonPhrase(uint httpHandle, out IntPtr outReasonPhrase);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetSecondaryToken(uint httpHandle, out IntPtr secondaryToken);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetResponseHeaders(uint httpHandle, out IntPtr outHeaders);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetResponseServerCertificate(uint httpHandle, out IntPtr outCertificate);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetResponseTrustFailureFlags(uint httpHandle, out uint outTrustFailureFlags);

        /// <summary>
        /// Works from a connection handle and a URL rather than an HTTP request. It returns the
        /// certificate pointer and the trust failure flags in one call, where the response methods
        /// above return them in two.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_GetServerCertificate(uint connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string serverUrl, out IntPtr outCertificate, out uint outTrustFailureFlags);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_FreeCertificate(IntPtr certificate);

        /// <summary>
        /// Hands back a second certificate pointer in outCertificate. The original and the copy are
        /// separate pointers, each with its own native lifetime.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DuplicateCertificate(IntPtr certificate, out IntPtr outCertificate);

        /// <summary>
        /// The caller supplies pBuffer, either unmanaged memory or a pinned array, with room for at
        /// least maxNumberOfBytesToRead bytes. Only pActualNumberOfBytesRead bytes are valid
        /// afterwards. For example, with a 4096-byte buffer and 1000 reported, bytes 1000 to 4095
        /// hold nothing from this read.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_ReadResponseBodyStream(uint httpHandle, IntPtr pBuffer, uint maxNumberOfBytesToRead, out uint pActualNumberOfBytesRead);

        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ObrotroAuthManager_DestroyAMHttpRequest(uint httpHandle);

        /// <summary>
        /// Unlike every other import here, this one returns a pointer directly with no result code
        /// to check. Turning that pointer into text is left to the caller, since the return value
        /// carries no marshalling attribute.
        /// </summary>
        [DllImport("ObrotroAuthManagerApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ObrotroAuthManager_GetAMResultDescription(uint amResult);
    }
}
