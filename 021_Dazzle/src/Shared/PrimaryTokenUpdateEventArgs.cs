/*
 * Event data carrying an updated primary token and its time, both read-only after construction.
 */
using System;

namespace Shared
{
    public class PrimaryTokenUpdateEventArgs : EventArgs
    {
        public PrimaryTokenUpdateEventArgs(DateTime time, string token)
        {
            Time = time;
            Token = token;
        }

        public DateTime Time { get; }
        public string Token { get; }
    }
}
