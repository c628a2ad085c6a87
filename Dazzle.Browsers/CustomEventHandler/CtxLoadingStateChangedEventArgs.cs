/*
 * Event data for a loading change: the URL, and whether loading is starting (true) or has finished
 * (false).
 */
using System;

namespace Dazzle.Browsers.CustomEventHandler
{
    public class CtxLoadingStateChangedEventArgs : EventArgs
    {
        public CtxLoadingStateChangedEventArgs(bool isLoading, string url)
        {
            IsLoading = isLoading;
            Url = url;
        }

        public bool IsLoading { get; }
        public string Url { get; }
    }
}
