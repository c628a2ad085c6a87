/*
 * Holds a failure's error code, its description and extra named values.
 */
using System.Collections.Generic;

namespace AccountConfig
{
    public class CallbackFailurePayload
    {
        public int errorCode;

        public string errorDescription { get; set; }

        public Dictionary<string, object> payload;
    }
}
