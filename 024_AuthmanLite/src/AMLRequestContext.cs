/*
 * Holds one request's response and token and lets a caller wait for the response, either by
 * blocking or by awaiting a task, as chosen in the constructor; a producer sets Response before
 * calling GotResponse, which hands it to the waiter.
 */
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace AuthmanLite
{
    public class AMLRequestContext : IAMLRequestContext
    {
        ManualResetEventSlim ev;

        public IAMLResponse Response { get; set; }
        public string Token { get; set; }
        public TaskCompletionSource<IAMLResponse> responseCompletion { get; private set; }
        public bool LoggedOnState { get; set; }

        /// <summary>
        /// Only one waiting mechanism is created, so in blocking mode WaitForResponseCompletion
        /// returns null, and otherwise WaitForResponse returns at once.
        /// </summary>
        public AMLRequestContext(bool blocking)
        {
            if(blocking)
            {
                ev = new ManualResetEventSlim(false);
            }
            else
            {
                responseCompletion = new TaskCompletionSource<IAMLResponse>();
            }
        }

        public void GotResponse()
        {
            ev?.Set();
            responseCompletion?.SetResult(Response);
        }

        public void WaitForResponse()
        {
            ev?.Wait();
        }

        public Task<IAMLResponse> WaitForResponseCompletion()
        {
            return responseCompletion?.Task;
        }
    }
}
