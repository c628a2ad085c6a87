/*
 * Wraps a cleanup action so that disposing the scope, for example at the end of a using block,
 * runs it; Empty does nothing.
 */
namespace Obrotro.DesktopViewer.Utilities
{
    using System;

    internal struct DisposableScope : IDisposable
    {
        private readonly Action _disposeAction;

        private volatile bool _disposed;

        public DisposableScope(Action disposeAction)
        {
            this._disposed = false;
            this._disposeAction = disposeAction;
        }

        public static readonly DisposableScope Empty = new DisposableScope(() => { });

        public void Dispose()
        {
            if (!this._disposed)
            {
                this._disposeAction?.Invoke();
                // This is set only after the action returns, so if the action throws, a later
                // Dispose on this instance runs it again.
                this._disposed = true;
            }
        }
    }
}
