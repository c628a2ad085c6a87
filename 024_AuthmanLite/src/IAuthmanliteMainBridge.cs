/*
 * Declares the calls exchanged between the page's script and the native host under one object.
 * Every member but the four Encrypt and Decrypt calls returns void, so any other result comes back
 * through a separate call. Several members form pairs: a request and a matching ...Complete call
 * that take the same id parameter. When you change one member of a pair, keep both signatures in
 * step.
 */
namespace AuthmanLite
{
    /// <summary>
    /// The script object "ctxsNative": the page calls these methods by name, and the controller
    /// calls the rest to send requests to the page.
    /// </summary>
    public interface IAuthmanliteMainBridge
    {
        /// <summary>
        /// The caller supplies callBackId, and the request itself arrives as one JSON string.
        /// </summary>
        void fetchWithCallback(string callBackId, string inputJSON);
        void dispatchEventToNative(string event_ToNative);
        void DeleteWebViewCookies();
        void openLoginUrl(string param);
        void SetResponse(string amlResponseReceived);
        void SetResponseWithToken(string amlResponseReceived);
        void SetLoggedOffComplete(string id, string webLogoffUrl);
        void WriteAMLTrace(string traceParams);
        /// <summary>
        /// These four are the only members that return a value directly. The V2 forms pack their
        /// arguments into a single string parameter, where the older forms take a URL and a token.
        /// </summary>
        string Encrypt(string storeConfigUrl, string token);
        string EncryptV2(string param);
        string Decrypt(string storeConfigUrl, string token);
        string DecryptV2(string param);
        void SetLoggedOnState(string id, string response);
        void AuthmanLiteReady(string authmanLiteReadyParamsJson);
        void RefreshTokenFlowTriggered(string referenceUri, string id);
        void getCachedPrimaryTokenEntryComplete(string id, string response);
        void getCachedOIDCTokensEntryComplete(string id, string response);
        void getSessionCookieComplete(string id, string response);
        void getTranslatedUrlComplete(string id, string response);
        /// <summary>
        /// This is the one ...Complete call without an id, so at most one such reply can be told
        /// apart at a time.
        /// </summary>
        void getSecondaryTokenForUrlComplete(string response);
        void isIWAEnabled(string callBackId, string storeUrl);
        /// <summary>
        /// SendReceive and SendReceiveWithToken share this exact four-string signature.
        /// </summary>
        void SendReceive(string requestParams, string body, string headers, string id);
        void GetSecondaryToken(string serializedPayload);
        void SendReceiveWithToken(string requestParams, string body, string headers, string id);
        void IsLoggedOnToAuthService(string tokenServiceUrl, string id);
        void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType);
        void ClearStorage(string id);
        void LogOff(string id, string referenceUri);
        void SetStoreConfiguration(string accountInfo);
        void NetworkAvailabilityChanged();
        void GetCachedPrimaryTokenEntry(string id, string tokenInputParams);
        void getCachedOIDCTokensEntry(string id, string tokenInputParams);
        void storePrimaryTokenEntry(string id, string token);
        void storeOIDCTokensEntry(string id, string token);
        void getSessionCookie(string id, string url);
        void getTranslatedUrl(string id, string url);
    }
}
