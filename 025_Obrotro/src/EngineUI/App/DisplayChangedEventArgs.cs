/*
 * Event data holding the display count before and after a display change. Either count can come
 * from the constructor or an object initializer.
 */
using System;

namespace Obrotro.EngineUI.App
{
    internal class DisplayChangedEventArgs : EventArgs
    {
        public DisplayChangedEventArgs() { }
        public DisplayChangedEventArgs(int oldDisplayCount, int newDisplayCount)
        {
            OldDisplayCount = oldDisplayCount;
            NewDisplayCount = newDisplayCount;
        }
        public int OldDisplayCount { get; init; }
        public int NewDisplayCount { get; init; }
    }
}
