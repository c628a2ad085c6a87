using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dazzle;
using Dazzle.Launcher.Models;
using Dazzle.Logger;
using Dazzle.Model;

namespace BrowserLauncher
{
    /// <summary>
    /// Opens web and SaaS content: with the browser program the setting ContentBrowserPath names
    /// (given the URL), or else with the system's handler for the URL.
    /// </summary>
    public static class CtxBrowserHelper
    {
        /// <summary>
        /// Whether the workspace (enterprise) browser opens web content (value WorkspaceBrowserEnabled).
        /// </summary>
        public static bool WorkspaceBrowserEnabled()
        {
            return Config.ReadBool("WorkspaceBrowserEnabled", false);
        }

        public static bool ValidateUriScheme(string url, string scheme)
        {
            return Uri.TryCreate(url?.Trim(), UriKind.Absolute, out Uri uri) && string.Equals(uri.Scheme, scheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This device's id, as the store knows it (the client id of this user on this machine).
        /// </summary>
        public static string GetDeviceId()
        {
            return UtilityDotNet.DeviceIdGenerator.CreateClientID(IntPtr.Zero);
        }

        /// <summary>
        /// The gateway session cookie of an on-premises store: the store property NGSCookie of
        /// its logon point, or an empty string.
        /// </summary>
        public static string GetNGSCookieForOnPremStore(string logonPoint, IProvider store)
        {
            return string.IsNullOrEmpty(logonPoint) ? string.Empty : store.GetProperty("NGSCookie") ?? string.Empty;
        }

        /// <summary>
        /// Opens the content URL. BrowserNotAvailable when no browser could be started.
        /// </summary>
        public static LaunchStatus LaunchWithBrowser(IProvider store, IGlobalState state, string obrotroId, IResource resource, string url, IEnumerable<string> headers,
            string authDomain, string ngsCookie, string transactionId, string customerGuid)
        {
            string browser = Config.ReadString("ContentBrowserPath", null);
            try
            {
                Process process = string.IsNullOrEmpty(browser)
                    ? Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })
                    : Process.Start(new ProcessStartInfo(browser, "\"" + url + "\"") { UseShellExecute = false });
                Tracer.Launch.Trace("{0}: {1} opened {2} for {3}", transactionId, browser ?? "the system", url, resource?.FriendlyName);
                process?.Dispose();
                return LaunchStatus.Success;
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "{0}: no browser could open {1}", transactionId, url);
                return LaunchStatus.BrowserNotAvailable;
            }
        }

        /// <summary>
        /// A hybrid app URL (the citrixweb scheme) goes to the enterprise browser: the program the
        /// setting EnterpriseBrowserPath names.
        /// </summary>
        public static void LaunchHybridAppWithChromeEnterprise(string url)
        {
            string browser = Config.ReadString("EnterpriseBrowserPath", null);
            if (string.IsNullOrEmpty(browser))
            {
                Tracer.Launch.Error("No enterprise browser for {0}", url);
                return;
            }
            Process.Start(new ProcessStartInfo(browser, "\"" + url + "\"") { UseShellExecute = false })?.Dispose();
        }
    }
}
