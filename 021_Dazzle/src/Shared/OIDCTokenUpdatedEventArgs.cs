/*
 * Event data carrying an updated OIDC token and its time, both read-only after construction.
 */
using System;

namespace Shared
{
    public class OIDCTokenUpdatedEventArgs : EventArgs
    {
        public OIDCTokenUpdatedEventArgs(DateTime time, string token)
        {
            Time = time;
            Token = token;
        }

        public DateTime Time { get; }
        public string Token { get; }
    }
}
