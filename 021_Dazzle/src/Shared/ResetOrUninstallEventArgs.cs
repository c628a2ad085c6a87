/*
 * Event data recording when a reset or uninstall happened; Time is fixed at construction.
 */
using System;

namespace Shared
{
    public class ResetOrUninstallEventArgs : EventArgs
    {
        public ResetOrUninstallEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
