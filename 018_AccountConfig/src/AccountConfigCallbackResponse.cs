/*
 * Builds the success and failure responses handed back to native code, each with a status and a
 * dynamic payload, and defines the numeric error codes used for failures.
 */
using System.Collections.Generic;

namespace AccountConfig
{
    /// <summary>
    /// The enum detailing the status of request.
    /// </summary>
    public enum ResponseStatusEnum
    {
        Success = 0,
        Failure = 1
    }

    /// <summary>
    /// The class containing data to be returned to the native code as response to the request made.
    /// </summary>
    public class AccountConfigCallbackResponse
    {
        public ResponseStatusEnum status { get; set; }
        public dynamic payload { get; set; }

        /// <summary>
        /// Wraps the code and text in a CallbackFailurePayload whose inner dictionary always holds
        /// a commonName entry, which is empty by default.
        /// </summary>
        public static AccountConfigCallbackResponse GenerateFailureCallbackPayload(int errorCode, string errorDescription, string commonName = "")
        {
            var callbackPayload = new AccountConfigCallbackResponse
            {
                status = ResponseStatusEnum.Failure,
                payload = new CallbackFailurePayload
                {
                    errorCode = errorCode,
                    errorDescription = errorDescription,
                    payload = new Dictionary<string, object>()
                    {
                        {"commonName", commonName}
                    }
                }
            };
            return callbackPayload;
        }

        /// <summary>
        /// A null payload is replaced by an empty anonymous object, so a success response never
        /// carries a null payload.
        /// </summary>
        public static AccountConfigCallbackResponse GenerateSuccessCallbackPayload(object payload = null)
        {
            var callbackPayload = new AccountConfigCallbackResponse
            {
                payload = payload ?? new { },
                status = ResponseStatusEnum.Success
            };
            return callbackPayload;
        }

    }

    // Errors
    public sealed class FailureCodes
    {
        public const int CLOUD_FLOW_ERROR = 102;
        public const int GET_ACCOUNTS_ERROR = 103;
        public const int NO_TRUSTABLE_ACCOUNT = 104;
        public const int CUSTOM_PORTAL_FLOW_ERROR = 105;
        public const int REFRESH_FLOW_ERROR = 106;
        public const int ONPREM_FLOW_ERROR = 107;

    }
}
