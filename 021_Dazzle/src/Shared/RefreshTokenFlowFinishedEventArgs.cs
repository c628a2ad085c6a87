/*
 * Event data for a finished refresh-token flow; its constructor takes the reference URI before the
 * time, the reverse of LoginStartedEventArgs.
 */
using System;

namespace Shared
{
    public class RefreshTokenFlowFinishedEventArgs : EventArgs
    {
        public RefreshTokenFlowFinishedEventArgs(string referenceUri, DateTime time)
        {
            ReferenceUri = referenceUri;
            Time = time;
        }

        public string ReferenceUri { get; }
        public DateTime Time { get; }
    }
}
