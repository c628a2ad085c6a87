/*
 * Holds a fixed set of numeric error codes in an enum nested inside a class that has no other
 * members.
 */
namespace AuthmanLite
{
    public class AMLErrors
    {
        public AMLErrors()
        {
        }
        /// <summary>
        /// Every value is assigned explicitly and the numbers leave gaps (none between 14 and 40,
        /// or between 51 and 1000), so adding or reordering members never shifts existing codes; -1
        /// is the only negative value.
        /// </summary>
        public enum AuthmanliteErrorCodes
        {
            AML_REQUEST_ABORTED                                 = -1,

            AM_AUTH_RESULT_INTERACTION_NOT_ALLOWED              = 6,
            AM_AUTH_RESULT_CANCELLED_BY_USER                    = 8,

            AML_START_URL_REQUEST_EXCEPTION                     = 40,
            AML_REQUEST_TOKEN_RESPONSE_PARSE_ERROR              = 41,
            AML_SECONDARY_TOKEN_FETCH_FAIL                      = 42,
            AML_PRIMARY_TOKEN_FETCH_FAIL                        = 43,
            AML_INVALID_INPUT                                   = 44,
            AML_INSUFFICIENT_STORAGE_SPACE                      = 45,
            AML_POSSIBLE_AUTH_DOMAIN_CHANGE                     = 46,
            AML_SILENT_LOGIN_FAILURE                            = 49,
            AML_REQUEST_WEBVIEW_RESTART                         = 50,
            AML_INIT_GENERAL_FAILURE                            = 51,
        
            AML_HTTP_FETCH_EXCEPTION                            = 1000

        }
    }
}
