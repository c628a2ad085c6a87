/*
 * Event data carrying when the add-account window appeared; only the constructor sets Time.
 */
using System;

namespace Shared
{
    public class AddAccountWindowDisplayedEventArgs : EventArgs
    {
        public AddAccountWindowDisplayedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
