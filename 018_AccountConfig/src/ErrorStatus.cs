namespace AccountConfig
{
    /// <summary>
    /// Error codes of the account flows: the receiver's configure statuses (0 done, 11 cancelled by
    /// the user, 14 certificate error) and the account module's own; the page gets them as errorCode.
    /// </summary>
    public enum ErrorStatus
    {
        Success = 0,
        GeneralError = 1,
        InvalidUrl = 2,
        NetworkError = 3,
        ServerError = 4,
        AccountNotFound = 5,
        UserCancelled = 11,
        SslError = 14,
        GACSSettingsMalformedError = 40,
        GACSAccountNotFoundError = 41,
        GACSaccountExitsError = 42,
        __Last
    }

    public static class ErrorStatusExtensions
    {
        /// <summary>The status as a user reads it.</summary>
        public static string ToUserString(this ErrorStatus status)
        {
            switch (status)
            {
                case ErrorStatus.Success: return "the account was added";
                case ErrorStatus.InvalidUrl: return "the address is not a valid store address";
                case ErrorStatus.NetworkError: return "the store could not be reached";
                case ErrorStatus.ServerError: return "the store answered with an error";
                case ErrorStatus.AccountNotFound:
                case ErrorStatus.GACSAccountNotFoundError: return "no account was found at the address";
                case ErrorStatus.UserCancelled: return "cancelled by the user";
                case ErrorStatus.SslError: return "the store's certificate is not trusted";
                case ErrorStatus.GACSSettingsMalformedError: return "the configuration settings are malformed";
                case ErrorStatus.GACSaccountExitsError: return "an account already exists";
                default: return "error " + (int)status;
            }
        }
    }
}
