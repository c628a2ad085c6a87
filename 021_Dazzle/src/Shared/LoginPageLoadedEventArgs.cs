/*
 * Event data recording when the login page loaded; Time is fixed at construction.
 */
using System;

namespace Shared
{
    public class LoginPageLoadedEventArgs : EventArgs
    {
        public LoginPageLoadedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
