using System;

namespace Dazzle.BaseClassLibrary.CustomException
{
    /// <summary>
    /// A launch the session manager or the session engine refused, with its error code.
    /// </summary>
    public class CCMErrorException : Exception
    {
        public CCMErrorException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
