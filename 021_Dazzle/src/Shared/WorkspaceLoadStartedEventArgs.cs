/*
 * Event data recording when a workspace load started; Time is fixed at construction.
 */
using System;

namespace Shared
{
    public class WorkspaceLoadStartedEventArgs : EventArgs
    {
        public WorkspaceLoadStartedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
