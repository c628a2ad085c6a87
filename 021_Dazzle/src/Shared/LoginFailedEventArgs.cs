/*
 * Event data recording when a login failed; Time is fixed at construction.
 */
using System;

namespace Shared
{
    public class LoginFailedEventArgs : EventArgs
    {
        public LoginFailedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
