/*
 * Declares how launch failures become launch results and how they are shown, tracked per
 * transaction id. CommsError and CCMErrorException each have a conversion method and a matching
 * method that clears their error codes from a result list. Other members set the component name,
 * error code, remedy, recommendation and Fix button for one transaction, and update a launch box
 * by id.
 */
using System.Collections.Generic;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Model;

namespace Components.LaunchError
{
    /// <summary>
    /// Turns launch failures into launch results and shows them to the user.
    /// </summary>
    public interface ILaunchErrorHandler
    {
        void ClearCommsErrorCodeForTheTransactionId(List<LaunchResult> launchresult, string transactionId);

        LaunchResult CommsErrorToLaunchResult(bool isLaunchUICancelled, CommsError ce);

        /// <summary>
        /// Callers that leave out showToast pass true.
        /// </summary>
        void DisplayLaunchError(List<LaunchResult> launchResults, string transactionId, IResource optResource, IProvider store, bool showToast = true);

        void ShouldEnableFixButton(string transactionId, string isEnabled);

        void SetErrorComponentNameAndErrorCodeForTheError(string transactionID, string errorComponentName, string errorCode);

        void SetRemedyAndRecommendationForTheError(string transactionID, string recommendation, string remedy);

        LaunchResult CCMErrorToLaunchResult(string transactionId, CCMErrorException exception);

        void ClearCCMErrorCodeForTheTransactionId(List<LaunchResult> launchresult, string transactionId);

        void UpdateLaunchBox(uint launchBoxId, string message, uint progressCount, string messageDetails, bool isCancelled);
    }
}
