using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;
using UtilityDotNet;

namespace AccountConfig.GACS
{
    public class PostAuthCallImpl : IPostAuthCallImpl
    {
        private readonly CWAHelper _cwaHelper;

        public PostAuthCallImpl(CWAHelper cwaHelper)
        {
            // The helper is required because every call resolves the store through it.
            _cwaHelper = cwaHelper ?? throw new ArgumentNullException(nameof(cwaHelper));
        }

        public string makePostAuthCall(GacsIpcMessage postAuthReqIpcMessage, List<IProvider> providers)
        {
            string postAuthResponseBody = string.Empty;
            try
            {
                // The request names its target store (StoreUrl); use that store's
                // credentials so a cart whose request the GACS plugin classifies as
                // a non-default on-prem store is authenticated as that store,
                // not the default store (which left the request without a valid user)
                var gacsStoreInfo = ResolveStoreForRequest(postAuthReqIpcMessage?.StoreUrl);
                if (gacsStoreInfo == null || string.IsNullOrWhiteSpace(gacsStoreInfo.configUrl))
                {
                    Tracer.GACS.Trace($"[GACS_NEW][POST_AUTH]No resolvable store (empty configUrl) for requestStoreUrl='{postAuthReqIpcMessage?.StoreUrl}'; skipping post-auth call.");
                    return postAuthResponseBody;
                }

                // Validate the request target before authenticating so a malformed
                // missing url does not cause a confusing SocketException from authentication
                if (string.IsNullOrWhiteSpace(postAuthReqIpcMessage?.Url)
                    || !Uri.TryCreate(postAuthReqIpcMessage.Url, UriKind.Absolute, out _))
                {
                    Tracer.GACS.Trace($"[GACS_NEW][POST_AUTH]Missing/malformed request Url ('{postAuthReqIpcMessage?.Url}') for srId={gacsStoreInfo.serviceRecordId}; skipping post-auth call.");
                    return postAuthResponseBody;
                }

                // Only the exact text "True", ignoring case, selects the cloud path; any other
                // value, including null, authenticates as on-prem.
                var isCloudStore = bool.TrueString.Equals(gacsStoreInfo.cloudAccount, StringComparison.OrdinalIgnoreCase);
                Tracer.GACS.Trace($"[GACS_NEW][POST_AUTH]Store ({new Uri(gacsStoreInfo.configUrl).Host}) srId={gacsStoreInfo.serviceRecordId}, isCloud={isCloudStore}, requestStoreUrl='{postAuthReqIpcMessage?.StoreUrl}'.");
                Dazzle.DeliveryServicesClient.DeliveryServices.Responses.DSWebResponse dsResponse = isCloudStore
                    ? AuthHelper.GetAuthenticatedHttpResponseForCloud(postAuthReqIpcMessage, gacsStoreInfo)
                    : AuthHelper.GetAuthenticatedHttpResponseForOnPrem(postAuthReqIpcMessage, gacsStoreInfo, providers);
                var postAuthResponse = new GacsIpcMessage
                {
                    Method = postAuthReqIpcMessage.Method,
                    Url = postAuthReqIpcMessage.Url,
                    Body = dsResponse?.Content,
                    Headers = dsResponse?.Headers?.AllKeys?.ToDictionary(k => k, k => dsResponse.Headers[k]),
                    StatusCode = (int)(dsResponse?.Status ?? System.Net.HttpStatusCode.OK),
                };
                postAuthResponseBody = JsonConvert.SerializeObject(postAuthResponse);
            }
            catch (Exception ex)
            {
                // All exceptions are swallowed and logged; callers only ever see an empty string
                // on failure.
                Tracer.GACS.Trace($"[GACS_NEW][POST_AUTH]Exception occurred: {ex}");
            }
            return postAuthResponseBody;
        }

        /// <summary>
        /// Resolves the store the post-auth request targets. The request's GACS
        /// StoreUrl names the destination store; when it belongs to a non-default
        /// on-prem store we authenticate as that store so its own GACS
        /// persists the cart, matching the IPC8+ behavior where the request store
        /// determined the credentials. Falls back to the default store when the URL
        /// is empty, unknown, or the current store.
        /// </summary>
        private StoreInfo ResolveStoreForRequest(string storeUrl)
        {
            var defaultStoreInfo = _cwaHelper.GetGacsStoreInfo();
            // A blank request store url uses the default store without listing stores.
            if (string.IsNullOrWhiteSpace(storeUrl))
            {
                return defaultStoreInfo;
            }

            var storeList = _cwaHelper.GetAllStoreInfo();
            StoreInfo requestStoreInfo =
                storeList?.FirstOrDefault(si => storeUrl.Equals(si?.configUrl, StringComparison.OrdinalIgnoreCase))
                // Fall back to a host match so a mapped endpoint for the same store
                // (and a path-less variant of its configUrl) maps to the store's GACS
                ?? storeList?.FirstOrDefault(si => HostEquals(si?.configUrl, storeUrl));
            if (requestStoreInfo != null && !string.IsNullOrWhiteSpace(requestStoreInfo.serviceRecordId))
            {
                // A match with the same srId as the default still returns the default store
                // object.
                if (!string.Equals(requestStoreInfo.serviceRecordId, defaultStoreInfo?.serviceRecordId, StringComparison.OrdinalIgnoreCase))
                {
                    Tracer.GACS.Trace($"[GACS_NEW][POST_AUTH]Request store '{storeUrl}' (srId={requestStoreInfo.serviceRecordId}) differs from default (srId={defaultStoreInfo?.serviceRecordId}); authenticating as the request store.");
                    return requestStoreInfo;
                }
            }
            return defaultStoreInfo;
        }

        private static bool HostEquals(string configUrl, string storeUrl)
        {
            if (string.IsNullOrWhiteSpace(configUrl) || string.IsNullOrWhiteSpace(storeUrl)) { return false; }
            try
            {
                // Non-absolute urls never match, and any parse failure is treated as no match.
                return Uri.TryCreate(configUrl, UriKind.Absolute, out var a) && Uri.TryCreate(storeUrl, UriKind.Absolute, out var b)
                    && string.Equals(a.Host, b.Host, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }
    }
}
