using Dazzle.LaunchUtils.Launcher;
using Dazzle.Model;
using Shared;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AADSSO
{
    /// <summary>
    /// Interface for the AAD SSO contoller.
    /// </summary>
    public interface IAADSSOController
    {
        /// <summary>
        /// Make JS callback for requesting the plugin to get the access token.
        /// Returns a task to track the response from the plugin.
        /// </summary>
        /// <returns></returns>
        Task<Dictionary<string, string>> GetAADAccessToken(string transactionId, IICALauncher launcher);

        /// <summary>
        /// This will be the callback from plugin to sent the access token and AAD Nonce.
        /// We will set the response by transactionId.
        /// </summary>
        /// <param name="jsonObj"></param>
        void SetAADResponse(string jsonObj);

        /// <summary>
        /// Handle AAD SSO error.
        /// The response could have separate transaction Id. Use that to find the request from map and set the response.
        /// </summary>
        /// <param name="jsonObj"></param>
        void SetAADError(string jsonObj);

        /// <summary>
        /// Get the AAD public Key
        /// </summary>
        /// <returns>The AAD Public Key</returns>
        string GetAADSSOPublicKey();

        /// <summary>
        /// Fetches a token, launches the session with it, and reports the outcome to analytics when
        /// a store is given.
        /// </summary>
        void HandleAADSSOLaunch(IICALauncher launcher, string transactionId, bool isIcaFileTobeSaved, string launchedFrom, IProvider store);
    }

    /// <summary>
    /// Request Context for AAD SSO token request.
    /// It has specific task that we can track in controller to get the response
    /// </summary>
    public interface IAADSSORequestContext
    {
        /// <summary>
        /// Filled in just before the completion is signalled; the completed task carries this same
        /// value.
        /// </summary>
        Dictionary<string, string> Response { get; set; }

        TaskCompletionSource<Dictionary<string, string>> responseCompletion { get; }

        //Sets Access token Response
        void SetAccessTokenResponse();

        //Wait for AAD access token from the browser component
        Task<Dictionary<string, string>> WaitForAccessToken();

        /// <summary>
        /// Lets callers check for an earlier completion and avoid completing the same request
        /// twice.
        /// </summary>
        TaskStatus GetStatus();
    }
}
