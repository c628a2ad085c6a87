/*
 * Declares the contracts for one AuthmanLite request: the response fields sent back, and a request
 * context that holds that response, a completion source and a logged-on flag.
 */
using System.Threading.Tasks;
using Dazzle.Logger;

namespace AuthmanLite
{
    public interface IAMLResponse 
    {
        string Response { get; set; }
        string Token { get; set; }
        string ErrorCode { get; set; }
        string ErrorMsg { get; set; }
        string Id { get; set; }
    }

    public interface IAMLRequestContext
    {
        IAMLResponse Response { get; set; }
        TaskCompletionSource<IAMLResponse> responseCompletion { get; }
        bool LoggedOnState { get; set; }
        void GotResponse();
        void WaitForResponse();
        Task<IAMLResponse> WaitForResponseCompletion();
    }
}
