/*
 * Event data carrying the add-account flow's start time, read-only once constructed.
 */
using System;

namespace Shared
{
    public class AddAccountFlowStartedEventArgs : EventArgs
    {
        public AddAccountFlowStartedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
