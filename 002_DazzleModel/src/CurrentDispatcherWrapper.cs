using System.Threading;
using System.Windows.Threading;

namespace Dazzle.Model
{
    /// <summary>
    /// Wrapper class around the instance of the current dispatcher in WPF.
    /// </summary>
    /// <remarks>It masks the actual Dispatcher class with the IDispatcher class.</remarks>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        /// <summary>
        /// The constructor captures the dispatcher of whichever thread first touches the type,
        /// because it runs from the static initializer of Instance. The type must therefore first
        /// be used on the UI thread.
        /// </summary>
        private CurrentDispatcherWrapper()
        {
            DispatcherObject = Dispatcher.CurrentDispatcher;
        }

        /// <inherits />
        public Thread Thread { get { return DispatcherObject.Thread; } }

        /// <inherits />
        public Dispatcher DispatcherObject { get; private set; }

        /// <inherits />
        public void Invoke(System.Action a)
        {
            // Mono's Dispatcher implements none of the synchronous Invoke overloads, and no thread
            // of the program runs a dispatcher loop: the action runs on the calling thread, as WPF
            // runs it when called on the dispatcher's own thread.
            a();
        }

        /// <inherits />
        public object Invoke(System.Delegate method)
        {
            // An empty argument array is passed so that delegates taking no parameters can be
            // invoked.
            return DispatcherObject.Invoke(method, new object[] { });
        }

        /// <inherits />
        public object Invoke(System.Delegate method, object arg)
        {
            return DispatcherObject.Invoke(method, new object[] { arg });
        }

        /// <inherits />
        public bool CheckAccess()
        {
            return DispatcherObject.CheckAccess();
        }

        /// <summary>
        /// Static instance of this dispatcher.
        /// </summary>
        public static readonly IDispatcher Instance = new CurrentDispatcherWrapper();
    }
}
