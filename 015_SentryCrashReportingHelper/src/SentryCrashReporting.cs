using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotro.FeatureFlagsWrapper;
using Sentry;
using Sentry.Protocol;
using System.Net;
using UtilityDotNet;

namespace SentryCrashReportingHelper
{
    public class SentryCrashReporting
    {
        /// <summary>
        /// This flag disables the third-party data collection based on Machine level
        /// HKLM\SOFTWARE\Policies\Obrotro\ICA Client\Compliance
        /// DisableSend DWORD 32 set to 1
        /// </summary>
        const string disableThirdPartyRegPath = @"SOFTWARE\Policies\Obrotro\ICA Client\Compliance\Disable3rdPartyData";
        const string disableThirdPartyKey = @"DisableSend";
        /// <summary>
        ///  Branch will be set to 'Not found' when it is not known
        ///  Environment will be as follows
        /// 'Development' - feature and bugfix branches
        /// 'Master' - master branch
        /// 'Production' - all other cases
        /// </summary>
        const string productionEnvironment = "Production";
        const string masterEnvironment = "Master";
        const string developmentEnvironment = "Development";

        static string branchName = string.Empty;
        private static string clientId = null;
        private CWAHelper cwaHelper;
        private RegistryServices registryServices ;
        private IDisposable? sentrySDK = null;
        /// <summary>
        /// Values mirror Sentry.BreadcrumbLevel so AddBreadCrumb can cast directly; keep the
        /// numbers in step with that enum.
        /// </summary>
        public enum BreadcrumbLevel
        {
            Debug = -1,
            Info = 0,
            Warning = 1,
            Error = 2,
            Critical = 3,
        }

        public SentryCrashReporting()
        {
            cwaHelper = new CWAHelper();
            registryServices = new RegistryServices();
        }

        /// <summary>
        /// This function Initializes the Sentry SDK, Configure the scope to send the Sentry event to the cloud server 
        /// </summary>
        /// <param name="dsn"> Sentry DSN gives the URL to which the reports will be sent</param>
        /// <param name="processName"> processname is send key to Sentry SDK for the sentry backend identification</param>
        public void InitCrashReporting(string dsn = "https://examplePublicKey@o0.ingest.sentry.io/0", string processName = "Default")
        {
            // When the flag is off, Init never runs and sentrySDK stays null; the static capture
            // and flush methods still call SentrySdk and rely on it treating an uninitialised SDK
            // as a no-op.
            if (IsSentryFlagDisabled())
            {
                return;
            }

            sentrySDK = SentrySdk.Init(options =>
            {
                options.HttpProxy = WebRequest.GetSystemWebProxy();
                // SENTRY_DSN points the reports at another endpoint (e.g. one on this machine).
                options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? dsn;

                options.Release = cwaHelper.GetAppVersionForWindows();
                if (string.IsNullOrEmpty(options.Release))
                    options.Release = cwaHelper.GetInstallerVersion();
                options.AutoSessionTracking = true;

                // Fills the static branchName that CaptureExceptionWithScope later reads; before
                // Init runs it is empty and that method tags "Not found".
                cwaHelper.CheckIfInternalData(ref branchName);
                // Matching is case-sensitive substring search, so "Feature/x" or "Master" fall
                // through to Production. Checks run in order: a branch containing both "bugfix"
                // and "master" is reported as Development.
                if (branchName.Contains("feature") || branchName.Contains("bugfix"))
                {
                    options.Environment = developmentEnvironment;
                }
                else if (branchName.Contains("master"))
                {
                    options.Environment = masterEnvironment;
                }
                else
                {
                    options.Environment = productionEnvironment;
                }
                options.AttachStacktrace = true;
                options.ShutdownTimeout = TimeSpan.FromSeconds(10);
                // Global mode keeps one scope for the whole process rather than per async flow, so
                // tags set below apply to events from every thread.
                options.IsGlobalModeEnabled = true;
            });

            // Read after Init so the scope set below goes to the SDK instance just created;
            // clientId is static and shared by every instance of this class.
            clientId = cwaHelper.GetClientIdForWindows();
            SentrySdk.ConfigureScope(scope =>
            {
                // The entry assembly name wins over processName; the parameter is only used when
                // there is no entry assembly.
                scope.SetTag("process", System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? processName);
                scope.SetTag("branch", branchName);
                scope.User = new SentryUser
                {
                    Id = SentryCrashReporting.clientId
                };
            });
        }

        public bool IsSentryFlagDisabled()
        {
            bool b = false;
            using (RegistryKey? policyKey = registryServices.OpenSubKey(disableThirdPartyRegPath, RegistryBase.HKLM))
            {
                b = registryServices.GetDwordValue(policyKey, disableThirdPartyKey, 0) == 1;
            }
            if (!b)
            {
                // The false argument is passed as the default when the flag cannot be read, so
                // reporting stays off unless the flag explicitly enables it.
                b = !FeatureFlagHelper.isSentryCrashReportingEnabled(false);
            }
            return b;
        }

        public static void CaptureException(Exception e)
        {
            SentrySdk.CaptureException(e);
        }

        public static void CaptureMessage(string msg)
        {
            SentrySdk.CaptureMessage(msg);
        }

        /// <summary>
        /// Capture Exception with scope
        /// This is used by existing code that doesn't have custom tags
        /// </summary>
        public static void CaptureExceptionWithScope(Exception ex, string exdetail)
        {
            SentrySdk.CaptureException(ex, scope =>
            {
                scope.SetExtra("Message", exdetail);
                scope.SetTag("process", System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name);
                scope.SetTag("branch", string.IsNullOrEmpty(branchName) ? "Not found" : branchName);
                if (!string.IsNullOrEmpty(clientId))
                {
                    scope.User = new SentryUser
                    {
                        Id = SentryCrashReporting.clientId
                    };
                }
            });
        }

        /// <summary>
        /// Capture Exception with scope including custom tags and optional attachment file
        /// This is used by Workspace considering it needs custom failureCode + failureUri for better grouping/search in Sentry
        /// </summary>
        /// <param name="ex">Exception to capture</param>
        /// <param name="exceptionTags">Custom tags to attach (e.g., failureCode, failureUri)</param>
        /// <param name="attachmentFilePath">Optional file path to attach (e.g., install logs for IPC failures)</param>
        public static void CaptureExceptionWithScopeAndCustomTags(Exception ex, Dictionary<string, string> exceptionTags, string? attachmentFilePath = null)
        {
            SentrySdk.CaptureException(ex, scope =>
            {
                if (exceptionTags != null)
                {
                    foreach (var tag in exceptionTags)
                    {
                        // Empty or null tag values become the literal "Null"; non-empty values are
                        // trimmed. A dictionary cannot carry duplicate keys, so each tag is set
                        // once.
                        scope.SetTag(tag.Key, string.IsNullOrEmpty(tag.Value) ? "Null" : tag.Value.Trim());
                    }
                }

                // Attach file if provided and file exists. Cap the read at 10 MB and wrap file I/O so a
                // missing/locked/oversized file never prevents the exception event from being sent.
                if (!string.IsNullOrEmpty(attachmentFilePath) && File.Exists(attachmentFilePath))
                {
                    try
                    {
                        const long MaxAttachmentSizeBytes = 10L * 1024 * 1024;
                        byte[] fileBytes;
                        // FileShare.ReadWrite lets a log still being written by another process be
                        // opened instead of failing with a sharing violation.
                        using (FileStream fs = new FileStream(attachmentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // 10L keeps the arithmetic in long: 10 * 1024 * 1024 = 10,485,760
                            // bytes. A file of exactly that size is still attached.
                            if (fs.Length > MaxAttachmentSizeBytes)
                                throw new IOException($"Attachment '{attachmentFilePath}' exceeds the {MaxAttachmentSizeBytes / (1024 * 1024)} MB size limit ({fs.Length} bytes); skipping.");

                            fileBytes = new byte[fs.Length];
                            // ReadExactly throws EndOfStreamException, an IOException, if the file
                            // shrinks after Length was read, which the same catch handles.
                            fs.ReadExactly(fileBytes, 0, fileBytes.Length);
                        }
                        scope.AddAttachment(fileBytes, Path.GetFileName(attachmentFilePath));
                    }
                    catch (IOException ioEx)
                    {
                        // Don't let a failed attachment suppress the exception event itself. Record the skip as a breadcrumb so the cause is visible in Sentry.
                        SentrySdk.AddBreadcrumb($"Skipped attachment '{attachmentFilePath}': {ioEx.Message}", category: "attachment", level: Sentry.BreadcrumbLevel.Warning);
                    }
                }
            });
        }
        /// <summary>
        /// Flush the events collected by the Sentry SDK asynchronously. Waits 5 seconds for flush to finish and keeps provided timout for network connectivity.
        /// </summary>
        public static async Task FlushAsync()
        {
            // The 5-second cap bounds how long shutdown can block; events not delivered by then
            // may be lost.
            await SentrySdk.FlushAsync(TimeSpan.FromSeconds(5));
        }
        /// <summary>
        /// Flush the events collected by the Sentry SDK. Wait 5 seconds for flush to finish and keeps provided timout for network connectivity.
        /// </summary>
        public static void Flush()
        {
            SentrySdk.Flush(TimeSpan.FromSeconds(5));
        }
        /// <summary>
        /// Adding Custom bread crumb  to the events. 
        /// This is for User Action.
        /// This will be captured and sent to Sentry as change in user action.
        /// </summary>
        /// <param name="msg">Message to be attached</param>
        /// <param name="cat">Category to specify code part</param>
        /// <param name="lvl">Sentry Level to segregate criticallity</param>
        public static void AddBreadCrumb(string msg, string cat, BreadcrumbLevel lvl)
        {
            // The cast relies on this enum's values matching Sentry.BreadcrumbLevel one for one
            // (Debug -1 through Critical 3); reordering or renumbering either side silently
            // changes the level sent.
            SentrySdk.AddBreadcrumb(msg, cat, default, default, (Sentry.BreadcrumbLevel)lvl);
        }
    }
}
