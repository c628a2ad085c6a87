/*
 * Holds one token request: the controller stores Response, then SetAccessTokenResponse completes
 * the TaskCompletionSource with it, waking whoever waits on the task from WaitForAccessToken.
 */
using Dazzle.LaunchUtils.Launcher;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AADSSO
{
    public class AADSSORequestContext : IAADSSORequestContext
    {
        public Dictionary<string, string> Response { get; set; }

        public TaskCompletionSource<Dictionary<string, string>> responseCompletion { get; private set; }

        public AADSSORequestContext()
        {
            responseCompletion = new TaskCompletionSource<Dictionary<string, string>>();
        }

        //Sets Access token Response
        public void SetAccessTokenResponse()
        {
            // Setting task result
            responseCompletion?.SetResult(Response);
        }

        public Task<Dictionary<string, string>> WaitForAccessToken()
        {
            return this.responseCompletion?.Task;
        }

        /// <summary>
        /// SetResult throws once the task is complete, so callers check this status before
        /// completing it.
        /// </summary>
        public TaskStatus GetStatus()
        {
            return responseCompletion.Task.Status;
        }

    }
}
