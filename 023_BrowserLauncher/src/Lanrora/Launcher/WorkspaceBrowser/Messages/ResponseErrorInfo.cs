/*
 * Carries a reply's outcome as the errorInfo object of its JSON.
 * CtxBrowserHelper.SendResponseMessage fills it with code 1, Error severity and the message on
 * failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Outcome of a request: error code 0 with Info severity is success.
    /// </summary>
    public class ResponseErrorInfo
    {
        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty(PropertyName = "errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty(PropertyName = "extendedErrorCode")]
        public int ExtendedErrorCode { get; set; }

        /// <summary>
        /// StringEnumConverter writes the severity by name, so Error goes out as the text "Error",
        /// not as the number 2.
        /// </summary>
        [JsonProperty(PropertyName = "severity")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Severity Severity { get; set; }

        public ResponseErrorInfo(int errorCode, string errorMessage, int extendedErrorCode, Severity severity)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ExtendedErrorCode = extendedErrorCode;
            Severity = severity;
        }
    }
}
