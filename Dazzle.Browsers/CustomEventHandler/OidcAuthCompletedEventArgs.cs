/*
 * Event data carrying the navigation URL that reached the OIDC redirect scheme.
 */
using System;

namespace Dazzle.Browsers.CustomEventHandler
{
    public class OidcAuthCompletedEventArgs : EventArgs
    {
        public OidcAuthCompletedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
