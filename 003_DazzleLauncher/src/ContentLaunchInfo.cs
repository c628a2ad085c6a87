/*
 * Launches a published web or content resource and returns a LaunchResult. When an SSO URL is set,
 * it first sends an authenticated GET to that URL, reads the response body as the real content
 * URL, and keeps the response headers, a cookie and a customer id for the browser launch. The
 * resulting URL is then routed by scheme: http or https goes to a browser launch, citrixweb goes
 * to a hybrid launch, and any other scheme is started through the shell. The publish-safe and
 * publish-unsafe content policies gate the first and last routes. Most exits report an analytics
 * event through SendCASEvent before returning.
 */
using Analytics;
using AuthmanLite;
using BrandingHelper;
using BrowserLauncher;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.SessionAnalyticsEvent;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.Resources;
using Dazzle.ResourceProvider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Action = System.Action;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Describe an  Webapp launch or prelaunch
    /// </summary>
    public class ContentLaunchInfo : LaunchInfo
    {
        #region fields and properties
        /// <summary>
        /// Gets or sets the NGS cookie.
        /// </summary>
        public string NgsCookie { get; set; } = string.Empty;

        /// <summary>
        /// To get content launch Url
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// Contains content launch SSO URL.
        /// </summary>
        public string? SSOUrl { get; set; }

        #endregion
        #region Internal Methods

        /// <summary>
        /// The caller must pass a non-null optResource, because it is dereferenced unconditionally.
        /// The SSO step fills the locals below and NgsCookie, and these values are handed to the
        /// browser launch later, so the SSO step has to run first.
        /// </summary>
        internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, LaunchContext launchContext, IResource? optResource, LaunchProgressUI launchProgressUI, uint launchId, LaunchHelper launchHelper, ICLInfo? clInfo = null, string? iconPath = null, string storeBrowseCmd = "")
        {
            // Starts as Url and is replaced by the SSO response body when an SSO URL is set. All
            // later scheme checks use the replaced value.
            var contentUrl = Url;
            // These stay at their defaults unless the SSO step or the secondary token request
            // below fills them.
            IEnumerable<string>? allheaders = null;
            string authdomain = "";
            IAuthenticatingDeliveryWebService? ws = null;
            var customerGuid = string.Empty;
            ConfigUtils.GetInternalResourceId(optResource!.RID);
            Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch flow started");

            // We are in prelaunch scenario for SaaS app and sending request to the server lazily through executing SSO URL
            if (!string.IsNullOrEmpty(SSOUrl))
            {
                Tracer.Launch.Trace(TraceKind.Error, "Content SSO URL provided: " + SSOUrl);
                try
                {
                    // The auth domain is passed both to SetSaasContextInformation and to the
                    // browser launch.
                    authdomain = store?.GetProperty(Config.propertyAuthDomain) ?? null;
                    var request = new DSWebRequest(new Uri(SSOUrl));
                    request.Method = HttpMethod.GET;
                    request.Content = contentUrl;
                    // With the workspace browser enabled, the whole list is sent comma-joined, as
                    // "clipboard_v1,printing_v1,...". Otherwise only the single launch capability
                    // is advertised.
                    if (CtxBrowserHelper.WorkspaceBrowserEnabled())
                    {
                        var cwaCaps = new string[] { "clipboard_v1",
                            "printing_v1",
                            "toolbar_v1",
                            "download_v1",
                            "watermark_v1",
                            "proxytraffic_v1",
                            "keylogging_v1",
                            "screencapture_v1",
                            "upload_v1",
                            "webfiltering_v1",
                            "audio_capture_allowed_urls_v1",
                            "video_capture_allowed_urls_v1",
                            "insecure_content_allowed_for_urls_v1",
                            "notifications_blocked_for_urls_v1",
                            "popups_allowed_for_urls_v1",
                            "printing_v2",
                            "copy_v1",
                            "paste_v1",
                            "pii_control_v1",
                            "download_v2",
                            "upload_v2",
                            "citrixweb_launch_v1", };
                        request.Headers.Add("X-Obrotro-CWA-Caps", string.Join(",", cwaCaps));
                    }
                    else
                    {
                        request.Headers.Add("X-Obrotro-CWA-Caps", "citrixweb_launch_v1");
                    }
                    // The SaaS context is recorded on the store before the request is sent, so it
                    // is in place even if the request fails.
                    store?.SetSaasContextInformation(authdomain, store.GetNgsPolicyURL().ToString(), launchContext.ObrotroId, SSOUrl.ToString(), contentUrl);
                    // Cloud accounts, when AuthmanLite is supported, identify the user by UserOid
                    // and use the AML web service. A non-cloud result, or a null one, takes the
                    // other branch, which uses UserSID and an AuthManager connection.
                    if (Config.AuthmanLiteSupported && store?.IsCloudAccount() != null && store.IsCloudAccount().Value)
                    {
                        request.Headers.Add("X-Obrotro-Session-Details", GetPrelaunchHeaderValueForDirector(store.GetUserInfo(false).UserOid));
                        ws = new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService(null));
                    }
                    else
                    {
                        request.Headers.Add("X-Obrotro-Session-Details", GetPrelaunchHeaderValueForDirector(store.GetUserInfo(false).UserSID));
                        IAuthManagerConnection connect = AuthManager.CreateConnection();
                        var baseWS = new BasicAuthManDeliveryWebService();
                        ws = new AuthenticatingAuthManDeliveryWebService(connect, baseWS);
                    }
                    request.Headers.Add("Obrotro-TransactionId", launchContext.TransactionId);
                    // ReferenceUri is set only when the store has a non-empty ConfigURL.
                    if (!string.IsNullOrEmpty(store!.ConfigURL))
                        request.ReferenceUri = new Uri(store.ConfigURL);
                    // customerGuid is filled by reference here and reaches LaunchWithBrowser
                    // later.
                    DSWebResponse response = ws.SendAndReceiveWithToken(request, true, ref customerGuid);
                    if (response.Status == System.Net.HttpStatusCode.OK)
                    {
                        var contentType = response.ContentType.ToString();
                        allheaders = response.GetAllHeaders();
                        // For cloud stores the cookie is extracted from the response headers. For
                        // on-premises stores it comes from the default logon point stored in the
                        // registry for this service record.
                        if (store.IsCloudAccount()!.Value)
                        {
                            NgsCookie = CookieHandler.ExtractNgsCookie(allheaders);
                        }
                        else
                        {
                            var lp = ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(store.ServiceRecordId);
                            NgsCookie = CtxBrowserHelper.GetNGSCookieForOnPremStore(lp!, store);
                        }
                        Tracer.Launch.Trace(TraceKind.Trace, "All headers count :  {0}", allheaders?.Count() ?? 0);
                        // The body is decoded using the charset from Content-Type, with UTF-8 as
                        // the default. The decoded text becomes contentUrl, which is then routed
                        // by scheme below.
                        var encoding = GetEncodingFromContentType(contentType);
                        var reader = new StreamReader(new MemoryStream(response.Content), encoding);
                        contentUrl = reader.ReadToEnd();
                        Tracer.Launch.Trace(TraceKind.Error, "Content SSO replacement url is: " + contentUrl);
                    }
                    else
                    {
                        // A non-OK response maps to LaunchCancelled if the request was cancelled,
                        // to AuthenticationError if the auth domain changed, and to
                        // SSOAuthenticationFailure otherwise. The result is reported and returned
                        // without attempting any launch.
                        LaunchResult launchResult = LaunchResult.SSOAuthenticationFailure;           // defaulted to SSOAuthenticationFailure
                        if (response.WasCancelled)
                        {
                            Tracer.Launch.Trace(TraceKind.CompletedWithError, "Launch cancelled " + response.Status.ToString());
                            Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch cancelled by user");
                            launchResult = LaunchResult.LaunchCancelled;
                        }
                        else if (response.AuthDomainChangedError)
                        {
                            Tracer.Launch.Trace(TraceKind.CompletedWithError, "Authentication error occurred while connecting to store" + response.Status.ToString());
                            Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch failed due to authentication error");
                            launchResult = LaunchResult.AuthenticationError;
                        }
                        else
                        {

                            Tracer.Launch.Trace(TraceKind.CompletedWithError, "Content SSO failed server returned " + response.Status.ToString());
                            Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch failed due to server error");
                            launchResult = LaunchResult.SSOAuthenticationFailure;
                        }
                        SendCASEvent(store, launchResult, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                        return launchResult;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the SSO step ends the launch with SSOAuthenticationFailure.
                    // This includes a malformed SSOUrl rejected by the Uri constructor and an
                    // unknown charset name.
                    Tracer.Launch.Error(ex, "Content SSO failed, abort");
                    Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch failed due to generic error " + ex.Message);
                    SendCASEvent(store, LaunchResult.SSOAuthenticationFailure, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                    return LaunchResult.SSOAuthenticationFailure;
                }
            }
            else if (launchHelper.CheckSchemaForUri(contentUrl) && store!.GetSecureBrowserPolicyUrl() != null)
            {
                // Without an SSO URL, an http or https URL on an on-premises store fetches a
                // secondary token for the secure browser policy URL, which can fill customerGuid.
                // A null cloud state skips this.
                if (store.IsCloudAccount().HasValue && !store.IsCloudAccount().Value)
                    store.GetDSAuthSecondaryToken(store.GetSecureBrowserPolicyUrl()!, ref customerGuid);
            }

            // CheckSchemaForUri accepts only absolute http or https URLs after trimming.
            if (launchHelper.CheckSchemaForUri(contentUrl))
            {
                Tracer.Launch.Trace(TraceKind.Error, "URL is http or https.");
                if (Config.PublishSafeContent) // launch the safe URL
                {
                    Tracer.Launch.Trace(TraceKind.Error, "PublishSafeContent is set.");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launch Publish Safe Content flow started");
                    var launchstatus = CtxBrowserHelper.LaunchWithBrowser(store, state, launchContext.ObrotroId, optResource, contentUrl, allheaders, authdomain, NgsCookie, launchContext.TransactionId, customerGuid);
                    // Only BrowserNotAvailable counts as failure. Every other status, CEBFallback
                    // included, is treated as success.
                    LaunchResult launchResult = (launchstatus == LaunchStatus.BrowserNotAvailable) ? LaunchResult.BrowserNotAvailable : LaunchResult.Success;
                    if (launchResult != LaunchResult.Success)
                    {
                        SendCASEvent(store, launchResult, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                        return launchResult;
                    }

                    // The launch is recorded on the server only when the store is a ProviderBase.
                    // For any other store type this step is skipped.
                    var propServer = store as ProviderBase;
                    propServer?.SendRecordLaunchUrlToServer(optResource, launchContext.TransactionId);

                    if (Config.IsLaunchCEBFromWSUIEnabled)
                    {
                        try
                        {
                            // After Success or CEBFallback, the browser resource whose RID
                            // contains ObrotroBrowserResourceID is looked up in state.Resources
                            // and recorded as launched too.
                            if ((launchstatus == LaunchStatus.Success || launchstatus == LaunchStatus.CEBFallback) && optResource.ObrotroBrowserResourceID != null)
                            {
                                var cebResourcefromRecents = state.Resources.FirstOrDefault(r => r.RID.Contains(optResource.ObrotroBrowserResourceID));
                                if (cebResourcefromRecents != null)
                                {
                                    propServer?.SendRecordLaunchUrlToServer(cebResourcefromRecents, launchContext.TransactionId);
                                }
                                else
                                {
                                    Tracer.Launch.Trace("No CEB resource found to record launch");
                                    Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " No Browser resource found in recents to launch");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while recording sends a BrowserNotAvailable event but does
                            // not change the outcome. Control still reaches the success event at
                            // the end, so both events are sent.
                            SendCASEvent(store, LaunchResult.BrowserNotAvailable, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                            Tracer.Launch.Error(ex, "Recordlaunch failed, abort with transactionid : {0}", launchContext.TransactionId);
                            Tracer.Launch.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityWebApps} Recents Launch failed for transactionid:{launchContext.TransactionId} with error {ex.Message}");
                        }
                    }
                }
                else
                {
                    // With the policy off, a cancel event is sent, a blocking message box shows
                    // the URL, and LaunchCancelled is returned.
                    Tracer.Launch.Trace(TraceKind.Error, "PublishSafeContent is not set.");
                    Tracer.Launch.AOLogUserActivityWarning(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Cannot launch content as Allow/Prevent users to publish safe content policy is disabled");
                    SendCASEvent(store, LaunchResult.LaunchCancelled, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                    System.Windows.MessageBox.Show(String.Format(CommonResource.DisabledPublishedContent, contentUrl), BrandingHelper.BrandingHelper.BrandName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return LaunchResult.LaunchCancelled;
                }
            }
            else if (CtxBrowserHelper.ValidateUriScheme(contentUrl, "citrixweb"))            //launch the Citrixweb scheme in chrome space
            {
                // The hybrid launch's result is not checked, so this path always ends in the
                // success event.
                Tracer.Launch.Trace(TraceKind.Error, "URL is citrixweb scheme.");
                CtxBrowserHelper.LaunchHybridAppWithChromeEnterprise(contentUrl);
            }
            else
            {
                Tracer.Launch.Trace(TraceKind.Error, "URL is not http or https.");
                // This branch also receives any text that did not parse as an absolute URI.
                if (Config.PublishUnsafeContent)
                {
                    Tracer.Launch.Trace(TraceKind.Error, "PublishUnSafeContent is set. New process is started with URL.");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Launching unsafe content");
                    // Shell execution lets the operating system pick the handler registered for
                    // the URL's scheme.
                    Process.Start(new ProcessStartInfo(contentUrl) { UseShellExecute = true });
                }
                else
                {
                    Tracer.Launch.Trace(TraceKind.Error, "PublishUnSafeContent is not set.");
                    Tracer.Launch.AOLogUserActivityWarning(Config.SupportabilityPrefix + Config.SupportabilityWebApps + " Cannot launch content as Allow/Prevent users to publish unsafe content policy is disabled");
                    SendCASEvent(store, LaunchResult.LaunchCancelled, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                    System.Windows.MessageBox.Show(String.Format(CommonResource.DisabledPublishedContent, contentUrl), BrandingHelper.BrandingHelper.BrandName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return LaunchResult.LaunchCancelled;
                }
            }
            // Reached only by paths that did not return early.
            SendCASEvent(store, LaunchResult.Success, launchContext.TransactionId, optResource.FriendlyName, "Success");
            return LaunchResult.Success;

        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Success maps to AppLaunchSuccess. BrowserNotAvailable and SSOAuthenticationFailure map
        /// to AppLaunchFailure. HardCodedResource, AuthenticationError and LaunchCancelled map to
        /// AppLaunchCancel. Any other result maps to Unknown and sends nothing. Anonymous events
        /// are allowed when the store has an analytics store URL.
        /// </summary>
        private void SendCASEvent(IProvider store, LaunchResult launchResult, string transactionId, string saasAppName, string statusString)
        {
            var analytics = CtxAnalytics.GetAnalytics();
            var allowAnonymous = store.GetAnalyticsStoreURL() != null;
            var service = new AnalyticsEventService((ICtxAnalytics)analytics, store.ConfigURL, store.ServiceRecordId, store.UserName, allowAnonymous);
            var sendEvent = CASEventCode.Unknown;
            switch (launchResult)
            {
                case LaunchResult.Success: sendEvent = CASEventCode.AppLaunchSuccess; break;
                case LaunchResult.BrowserNotAvailable:
                case LaunchResult.SSOAuthenticationFailure: sendEvent = CASEventCode.AppLaunchFailure; break;
                case LaunchResult.HardCodedResource:
                case LaunchResult.AuthenticationError:
                case LaunchResult.LaunchCancelled: sendEvent = CASEventCode.AppLaunchCancel; break;
                default: sendEvent = CASEventCode.Unknown; break;
            }
            if (sendEvent != CASEventCode.Unknown)
                service.SendAnalyticsEvent(sendEvent, store.UserName, transactionId, saasAppName, statusString);
        }

        /// <summary>
        /// Returns base64 of UTF-8 JSON with the keys userId, deviceId, deviceName and deviceIp, in
        /// that order, for example
        /// {"userId":"u1","deviceId":"d1","deviceName":"h1","deviceIp":"..."}.
        /// </summary>
        private string GetPrelaunchHeaderValueForDirector(string userID)
        {
            var dict = new Dictionary<string, string>();
            string deviceId = "";
            string hostName = "";
            string clientIPAddress = "";
            // The three values are fetched in order. If one fetch throws, that value and the ones
            // after it stay empty strings, but the header is still built.
            try
            {
                deviceId = CtxBrowserHelper.GetDeviceId();
                clientIPAddress = BaseClassLibrary.Net.HostIPAddr.GetClientIPAddress();
                hostName = System.Net.Dns.GetHostName();
            }
            catch (Exception ex)
            {
                Tracer.Launch.Error(ex, "Exception occured while fetching prelaunch header for director");
            }
            dict.Add("userId", userID);
            dict.Add("deviceId", deviceId);
            dict.Add("deviceName", hostName);
            dict.Add("deviceIp", clientIPAddress);
            var prelaunchInformationHeaderValue = JsonConvert.SerializeObject(dict);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(prelaunchInformationHeaderValue));
        }
        private static string GetAuthDomainValue(string url)
        {
            var p = "prelaunch?AD=";
            var authDomainValue = "";
            var startVal = url.IndexOf(p, StringComparison.OrdinalIgnoreCase);
            if (startVal != -1)
            {
                authDomainValue = url.Substring(startVal + p.Length);
            }
            return authDomainValue;
        }

        /// <summary>
        /// For example, "text/plain; charset=utf-16" splits on ';' into the part " charset=utf-16",
        /// which yields Encoding.GetEncoding("utf-16"). Parts without exactly one '=' are skipped,
        /// and the first charset found wins.
        /// </summary>
        private static Encoding GetEncodingFromContentType(string _strToParse)
        {
            Encoding defEncoding = Encoding.UTF8;
            foreach (var item in _strToParse.Split(';'))
            {
                var keyvalue = item.Split('=');
                if (keyvalue.Length == 2 && keyvalue[0].Trim().ToLowerInvariant() == "charset")
                {
                    // An unknown charset name makes GetEncoding throw, so the caller must handle
                    // the exception.
                    defEncoding = Encoding.GetEncoding(keyvalue[1].Trim());
                    break;
                }
            }
            return defEncoding;
        }

        #endregion
    }
}
