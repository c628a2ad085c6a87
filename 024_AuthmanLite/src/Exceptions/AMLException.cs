using System;

namespace AuthmanLite.Exceptions
{
    /// <summary>
    /// A request to AuthmanLite that failed with one of its error codes.
    /// </summary>
    public class AMLException : Exception
    {
        public AMLException(AMLErrors.AuthmanliteErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public AMLErrors.AuthmanliteErrorCodes ErrorCode { get; }
    }
}
