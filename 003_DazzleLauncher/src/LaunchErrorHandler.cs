/*
 * Maps launch failures from store communication and from the session manager to LaunchResult
 * values, remembers each failed launch's error code under its transaction id, and reports failed
 * results to the trace log, the progress UI, an optional dialog and analytics. Store codes and
 * session manager codes live in two separate concurrent dictionaries on one shared instance. A
 * code recorded through SetCommsErrorCodeForTheTransactionId or GetCCMExceptiontoLaunchResult is
 * picked up by DisplayLaunchError for the same transaction id, which prefers the session manager
 * code, and the Clear methods drop it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Turns launch failures (store errors, session manager errors) into launch results, keeps
    /// their error codes per launch (transaction id), and shows the failed results to the user:
    /// a launch error notification, and with showToast a dialog.
    /// </summary>
    public class LaunchErrorHandler
    {
        /// <summary>
        /// Created eagerly with the type. Codes recorded through one instance are invisible to any
        /// other, so callers go through Instance.
        /// </summary>
        private static readonly LaunchErrorHandler instance = new LaunchErrorHandler();
        /// <summary>
        /// Maps a transaction id to its store error id. A later set for the same id overwrites the
        /// earlier one; the concurrent dictionary lets several threads record and read without
        /// extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> commsErrorCodes = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Maps a transaction id to the session manager's numeric error code, kept as text.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> ccmErrorCodes = new ConcurrentDictionary<string, string>();

        public static LaunchErrorHandler Instance => instance;

        /// <summary>
        /// A user cancel gives Cancelled; a credentials problem AuthenticationError; a resource the
        /// store no longer has (or disabled) ResourceUnavailable; a timeout ConnectivityTimeout; a
        /// store that could not be reached ConnectivityFailure; anything else IcaFileRetrivalFailed.
        /// </summary>
        public LaunchResult GetCommsErrorToLaunchResult(bool isLaunchUICancelled, CommsError commsError)
        {
            // Checked first, because Cancelled is also a credentials problem other than None and
            // would otherwise come out as AuthenticationError.
            if (isLaunchUICancelled || commsError.CredentialsProblem == CredentialsFailure.Cancelled)
            {
                return LaunchResult.Cancelled;
            }
            if (commsError.CredentialsProblem != CredentialsFailure.None)
            {
                return LaunchResult.AuthenticationError;
            }
            // Failure types not listed here fall through to the connectivity test below.
            switch (commsError.FailureType)
            {
                case ErrorType.ResourceNotFound:
                case ErrorType.AppRemoved:
                case ErrorType.ResourceDisabled:
                case ErrorType.ApplicationDisabled:
                    return LaunchResult.ResourceUnavailable;
                case ErrorType.RequestTimeout:
                    return LaunchResult.ConnectivityTimeout;
            }
            // Reached only when the switch returned nothing. A RequestTimeout whose inner
            // exception is a WebException still gives ConnectivityTimeout, because the switch runs
            // first.
            if (commsError.ShowAsCouldNotContactStore || commsError.InnerException is WebException)
            {
                return LaunchResult.ConnectivityFailure;
            }
            return LaunchResult.IcaFileRetrivalFailed;
        }

        public void SetCommsErrorCodeForTheTransactionId(string transactionId, string errorId)
        {
            // A null id or an empty error id is ignored, so an empty id never overwrites a code
            // already kept.
            if (transactionId != null && !string.IsNullOrEmpty(errorId))
            {
                commsErrorCodes[transactionId] = errorId;
            }
        }

        public string GetCommsErrorCode(string transactionId)
        {
            // Gives an empty string, never null, for a null or unknown id, so callers test the
            // result with IsNullOrEmpty.
            return transactionId != null && commsErrorCodes.TryGetValue(transactionId, out string code) ? code : string.Empty;
        }

        /// <summary>
        /// Forgets the launch's store error code once its results have been reported.
        /// </summary>
        public void ClearCommsErrorCodeForTheTransactionId(List<LaunchResult> launchResults, string transactionId)
        {
            if (transactionId != null)
            {
                // TryRemove does nothing when the id has no code.
                commsErrorCodes.TryRemove(transactionId, out _);
            }
        }

        /// <summary>
        /// Keeps the session manager's error code for the launch; the launch result is ICAFileIssue
        /// (the ICA file could not be started).
        /// </summary>
        public LaunchResult GetCCMExceptiontoLaunchResult(string transactionId, CCMErrorException exception)
        {
            // Logged even with a null transaction id; the code is kept only for a non-null one.
            Tracer.Launch.Error("{0}: session manager error {1}: {2}", transactionId, exception.ErrorCode, exception.Message);
            if (transactionId != null)
            {
                // An ErrorCode of 5 is kept as "5"; a repeat for the same launch overwrites it.
                ccmErrorCodes[transactionId] = exception.ErrorCode.ToString();
            }
            // Every session manager error gives ICAFileIssue whatever its code; only the kept code
            // tells the errors apart.
            return LaunchResult.ICAFileIssue;
        }

        public string GetCCMErrorCode(string transactionId)
        {
            return transactionId != null && ccmErrorCodes.TryGetValue(transactionId, out string code) ? code : string.Empty;
        }

        public void ClearCCMErrorCodeForTheTransactionId(List<LaunchResult> launchResults, string transactionId)
        {
            if (transactionId != null)
            {
                ccmErrorCodes.TryRemove(transactionId, out _);
            }
        }

        /// <summary>
        /// Shows each failed result of the launch: its error code and a launch error notification,
        /// and with showToast a dialog as well. The failures are sent to analytics.
        /// </summary>
        public void DisplayLaunchError(List<LaunchResult> launchResults, string transactionId, IResource optResource, IProvider store, bool showToast = true)
        {
            // A null list counts as empty. Both success values are dropped, so a list of successes
            // shows nothing and sends no analytics.
            List<LaunchResult> failures = (launchResults ?? new List<LaunchResult>())
                .Where(r => r != LaunchResult.LaunchSuccess && r != LaunchResult.Success).ToList();
            string storeUrl = store?.ConfigURL ?? string.Empty;
            foreach (LaunchResult result in failures)
            {
                // Codes are keyed by transaction id only, so every failure of one launch gets the
                // same code. The store code is used only when the session manager left none.
                string code = GetCCMErrorCode(transactionId);
                if (string.IsNullOrEmpty(code))
                {
                    code = GetCommsErrorCode(transactionId);
                }
                // With code "1030" a ConnectivityTimeout shows ErrorCode "ConnectivityTimeout
                // (1030)"; with no code, just "ConnectivityTimeout". Without a resource the title
                // reads "Cannot start the resource".
                var info = new ErrorDisplayInfo
                {
                    ErrorTitle = "Cannot start " + (optResource?.FriendlyName ?? "the resource"),
                    ErrorMessage = Describe(result),
                    ErrorCode = string.IsNullOrEmpty(code) ? result.ToString() : result + " (" + code + ")"
                };
                Tracer.Launch.Error("{0}: {1}: {2} [{3}]", transactionId, info.ErrorTitle, info.ErrorMessage, info.ErrorCode);
                // The error code is set before the notification is raised for the same launch.
                LaunchProgressUI.SetLaunchErrorCode(transactionId, info.ErrorCode, storeUrl);
                LaunchProgressUI.NotifyLaunchError(transactionId, info.ErrorMessage, optResource?.FriendlyName ?? string.Empty, info.ErrorTitle, info.ErrorCode, storeUrl);
                if (showToast)
                {
                    // With showToast false, the failure reaches only the log and the progress UI.
                    TaskDialogBox.Show(info.ErrorTitle + Environment.NewLine + info.ErrorMessage + Environment.NewLine + info.ErrorCode);
                }
            }
            // Analytics gets one call for all failures after the loop, with its own copy of the
            // list.
            if (failures.Count > 0)
            {
                AnalyticsEventSender.Instance.SendLaunchFailureEventsToGA(new List<LaunchResult>(failures));
            }
        }

        /// <summary>
        /// Several results share one message. Any result not listed falls to the default, which
        /// names the enum value.
        /// </summary>
        private static string Describe(LaunchResult result)
        {
            switch (result)
            {
                case LaunchResult.ResourceUnavailable:
                    return "The store does not offer this resource any more.";
                case LaunchResult.AuthenticationError:
                    return "Signing in to the store failed.";
                case LaunchResult.ConnectivityFailure:
                case LaunchResult.ConnectivityError:
                case LaunchResult.ConnectivityTimeout:
                case LaunchResult.LocalConnectivityFailure:
                    return "The store could not be reached.";
                case LaunchResult.IcaFileRetrivalFailed:
                    return "The store did not hand out the launch file.";
                case LaunchResult.ICAFileIssue:
                case LaunchResult.IcaFileContentCreationFailed:
                    return "The session could not be started from the launch file.";
                case LaunchResult.MissingPendingSoftware:
                case LaunchResult.LaunchMissingSoftware:
                    return "The session engine is not installed.";
                case LaunchResult.Cancelled:
                case LaunchResult.LaunchCancelled:
                    return "The launch was cancelled.";
                default:
                    return "The launch failed (" + result + ").";
            }
        }
    }
}
