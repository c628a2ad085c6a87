/*
 * Event data carrying the source string of an update-check request.
 */
using System;

namespace Shared
{
    public class CheckForUpdatesArgs : EventArgs
    {
        public string source;
    }
}
