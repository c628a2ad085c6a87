/*
 * Implements ILaunchErrorHandler by forwarding each call unchanged, either to the shared
 * LaunchErrorHandler instance or to static LaunchProgressUI members. It holds no state of its own
 * apart from its lazily created singleton.
 */
using Components.LaunchError;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Model;
using System.Collections.Generic;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Implementor of ILaunchErrorHandler interface
    /// </summary>
    public class ErrorHandler : ILaunchErrorHandler
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards. Creation is not locked.
        /// </summary>
        private static ErrorHandler? _instance;
        /// <summary>
        /// Instance for ErrorHandler class
        /// </summary>
        public static ErrorHandler Instance => _instance ??= new ErrorHandler();

        /// <inheritdoc/>
        public void ClearCommsErrorCodeForTheTransactionId(List<LaunchResult> launchresult, string transactionId)
        {
            // Clearing the stored comms error code for the transaction is done by the shared
            // handler.
            LaunchErrorHandler.Instance.ClearCommsErrorCodeForTheTransactionId(launchresult, transactionId);
        }

        /// <inheritdoc/>
        public LaunchResult CommsErrorToLaunchResult(bool isLaunchUICancelled, CommsError ce)
        {
            // Forwards to the shared handler's GetCommsErrorToLaunchResult, along with whether the
            // launch UI was cancelled.
            return LaunchErrorHandler.Instance.GetCommsErrorToLaunchResult(isLaunchUICancelled, ce);
        }

        /// <inheritdoc/>
        public void DisplayLaunchError(List<LaunchResult> launchResults, string transactionId, IResource optResource, IProvider store, bool showToast = true)
        {
            // showToast is passed through, so callers that omit it get a toast.
            LaunchErrorHandler.Instance.DisplayLaunchError(launchResults, transactionId, optResource, store, showToast);
        }

        /// <inheritdoc/>
        public void ShouldEnableFixButton(string transactionId, string isEnabled)
        {
            // isEnabled is forwarded as a string, unparsed, to the progress UI for this
            // transaction.
            LaunchProgressUI.ShouldEnableFixButton(transactionId, isEnabled);
        }

        /// <inheritdoc/>
        public void SetErrorComponentNameAndErrorCodeForTheError(string transactionID, string errorComponentName, string errorCode)
        {
            LaunchProgressUI.SetErrorComponentNameAndErrorCodeForTheError(transactionID, errorComponentName, errorCode);
        }

        /// <inheritdoc/>
        public void SetRemedyAndRecommendationForTheError(string transactionID, string recommendation, string remedy)
        {
            LaunchProgressUI.SetRemedyAndRecommendationForTheError(transactionID, recommendation, remedy);
        }


        /// <inheritdoc/>
        public LaunchResult CCMErrorToLaunchResult(string transactionId, CCMErrorException exception)
        {
            // Converting a CCM exception into a LaunchResult is done by the shared handler.
            return LaunchErrorHandler.Instance.GetCCMExceptiontoLaunchResult(transactionId, exception);
        }

        /// <inheritdoc/>
        public void ClearCCMErrorCodeForTheTransactionId(List<LaunchResult> launchresult, string transactionId)
        {
            LaunchErrorHandler.Instance.ClearCCMErrorCodeForTheTransactionId(launchresult, transactionId);
        }

        /// <inheritdoc/>
        public void UpdateLaunchBox(uint launchBoxId, string message, uint progressCount, string messageDetails, bool isCancelled)
        {
            // Passes the progress count and the cancelled flag straight to the launch box
            // identified by launchBoxId.
            LaunchProgressUI.UpdateLaunchBox(launchBoxId, message, progressCount, messageDetails, isCancelled);
        }
    }
}
