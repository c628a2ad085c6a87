/*
 * Event data for a started login: its time and reference URI, both read-only after construction.
 */
using System;

namespace Shared
{
    public class LoginStartedEventArgs : EventArgs
    {
        public LoginStartedEventArgs(DateTime time, string referenceUri)
        {
            Time = time;
            ReferenceUri = referenceUri;
        }

        public DateTime Time { get; }
        public string ReferenceUri { get; }
    }
}
