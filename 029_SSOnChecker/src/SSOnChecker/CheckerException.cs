using System;

namespace SSOnChecker
{
    /// <summary>Exception class PNA store</summary>
    public class CheckerException : Exception
    {
        /// <summary>Constructor</summary>
        /// <param name="msg">exception message</param>
        /// <param name="obj">array of objects</param>
        /// <remarks>This takes a message and object params in the same way as the format strings in string.Format(res.ErrorCodeMsg, arr) </remarks>
        /// <inheritdoc />
        public CheckerException(string msg, params Object[] obj)
            : base(String.Format(msg, obj))
        { }

        /// <inheritdoc />
        public override string ToString()
        {
            // Returns only the message, with no type name or stack trace.
            return this.Message;
        }
    }
}
