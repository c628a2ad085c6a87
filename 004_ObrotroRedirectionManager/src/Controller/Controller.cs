/*
 * Keeps the set of redirection managers for the UI, keyed by a session id and a manager category,
 * and creates, starts, looks up and tears them down. Initialize must run first: it stores the UI
 * callback and parent window and creates the dictionary. Every other method logs and returns, or
 * yields null, while that dictionary is missing. AddManager picks a parent window, builds the
 * manager for the category, runs its RunAsync on a new thread when it has a valid channel name,
 * and stores the manager and thread together. RemoveManager and RemoveAll undo this by removing
 * the entry, stopping the manager, waiting up to 1500 ms for its thread and disposing it, with all
 * dictionary access made under one lock object.
 */
namespace Obrotro.RedirectionManager.Controller
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;
    using Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout;
    using Obrotro.RedirectionManager.Manager.Common;
    using Obrotro.RedirectionManager.Manager.Display;
    using Obrotro.RedirectionManager.Manager.Input;
    using Obrotro.RedirectionManager.Manager.LocalIME;
    using Obrotro.RedirectionManager.Manager.Security;
    using Obrotro.RedirectionManager.Manager.Usb;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Obrotro.RedirectionManager.Manager.WC;

    /// <summary>
    /// Implements IController; one instance owns every manager it creates until that manager is
    /// removed.
    /// </summary>
    public class Controller : IController
    {
        #region Manager Classes

        /// <summary>
        /// Pairs a manager with the thread running its RunAsync method, so removal can stop the
        /// manager and then wait for that same thread.
        /// </summary>
        private class ManagerUnit
        {
            /// <summary>
            /// Null when the manager's ChannelName is Constants.VC_INVALID, because AddManager
            /// starts no thread for those managers.
            /// </summary>
            private readonly Thread managerThread;
            /// <summary>
            /// Settable so RemoveManager can clear it to null after disposing the manager.
            /// </summary>
            private RedirectionManagerBase managerObject;

            public ManagerUnit(Thread thread, RedirectionManagerBase manager)
            {
                this.managerThread = thread;
                this.managerObject = manager;
            }

            public Thread ManagerThread
            {
                get
                {
                    return this.managerThread;
                }
            }

            public RedirectionManagerBase ManagerObject
            {
                get
                {
                    return this.managerObject;
                }
                set
                {
                    this.managerObject = value;
                }
            }
        }

        /// <summary>
        /// Dictionary key made of a session id and a category. It does not override Equals or
        /// GetHashCode, so two keys only match by value when the dictionary is built with the
        /// nested EqualityComparer, as Initialize does.
        /// </summary>
        private class ManagerKey
        {
            protected readonly Int32 sessionId;
            protected readonly ManagerCategory type;

            public ManagerKey(Int32 id, ManagerCategory ty)
            {
                this.sessionId = id;
                this.type = ty;
            }

            public class EqualityComparer : IEqualityComparer<ManagerKey>
            {
                public bool Equals(ManagerKey lvalue, ManagerKey rvalue)
                {
                    // Two keys are equal only when both the session id and the category match.
                    return lvalue.sessionId.Equals(rvalue.sessionId) && lvalue.type.Equals(rvalue.type);
                }

                public int GetHashCode(ManagerKey value)
                {
                    // The two hashes are combined with XOR: session id 5 (an Int32 hashes to
                    // itself) and a category whose hash is 2 give 7. Keys that share a hash are
                    // still told apart by Equals above.
                    return value.sessionId.GetHashCode() ^ value.type.GetHashCode();
                }
            }

            public override String ToString()
            {
                // Used in the trace message written when a manager is removed by key, giving text
                // such as "Session id 5, Type USB".
                return "Session id " + sessionId.ToString() + ", Type " + type.ToString();
            }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Guards Managers; every method that reads or replaces the dictionary takes it. Monitor
        /// locks are re-entrant, so RemoveAll and the public RemoveManager can call the private
        /// RemoveManager while already holding it.
        /// </summary>
        private readonly Object managerLock = new Object();
        /// <summary>
        /// Null until Initialize runs; each method checks for this before touching it.
        /// </summary>
        private Dictionary<ManagerKey, ManagerUnit> Managers;
        /// <summary>
        /// Cast to InteropCallback wherever it is passed to a manager, so a non-null value must be
        /// of that concrete type.
        /// </summary>
        private IInteropCallback callbackToUI = null;
        /// <summary>
        /// Parent window for managers whose session id is -1.
        /// </summary>
        private IntPtr parent;

        #endregion

        #region Properties

        public IntPtr Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        #endregion

        #region IController Member Functions

        /// <summary>
        /// Stores the callback and parent window, then creates an empty dictionary with the key
        /// comparer. A second call starts a new empty dictionary in place of the old one.
        /// </summary>
        public void Initialize(IInteropCallback callbacks, IntPtr hWnd)
        {
            using (MyTraceModuleController.TraceEntryExit())
            {
                MyTraceModuleController.TraceInformation("Parent Window: {0}", hWnd);
                parent = hWnd;
                this.callbackToUI = callbacks;

                lock (managerLock)
                {
                    Managers = new Dictionary<ManagerKey, ManagerUnit>(new ManagerKey.EqualityComparer());
                }
            }
        }

        public void RemoveAll()
        {
            using (MyTraceModuleController.TraceEntryExit())
            {
                lock (managerLock)
                {
                    if (null == Managers)
                    {
                        MyTraceModuleController.TraceError("Managers list is not initialized");
                        return;
                    }

                    // ToList copies the keys first because RemoveManager removes entries, and
                    // removing from a dictionary while enumerating its live Keys collection throws
                    // InvalidOperationException.
                    foreach (ManagerKey key in Managers.Keys.ToList())
                        RemoveManager(key);
                }
            }
        }

        /// <summary>
        /// Creates and registers one manager for the given session and category. A failure at any
        /// step is logged, any partly built manager is cleaned up, and the method returns without
        /// throwing.
        /// </summary>
        public void AddManager(Int32 sessionUniqueId, ManagerCategory type)
        {
            using (MyTraceModuleController.TraceEntryExit())
            {
                MyTraceModuleController.TraceInformation("Adding manager: [sessionId={0}, category={1}]", sessionUniqueId, type);

                // We'll have a lock here to ensure some other object doesn't muck with parent.  There is no harm 
                // in locking here.  We should be creating the new manager on this thread as well, which means the 
                // various messages will be blocked in queue while we create this new manager
                lock (managerLock)
                {
                    RedirectionManagerBase opManager = null;
                    Thread opThread = null;

                    if (null == Managers)
                    {
                        MyTraceModuleController.TraceError("Managers list is not initialized");
                        return;
                    }

                    // Initialize a Win32WindowHandle object for the parent of an instance of the manager object
                    Win32WindowHandle parentWnd = null;

                    // Session id -1 selects the window passed to Initialize, read through Parent,
                    // as the parent.
                    if (-1 == sessionUniqueId)
                    {
                        MyTraceModuleController.TraceInformation("Using DesktopViewer as parent window");
                        parentWnd = new Win32WindowHandle(Parent);
                    }
                    else
                    {
                        MyTraceModuleController.TraceInformation("Not using DesktopViewer");
                        // Otherwise the UI callback is asked for the session's main window. A
                        // missing callback or delegate, or a zero handle, leaves parentWnd null.
                        if (callbackToUI != null && ((InteropCallback)callbackToUI).GetSessionMainWindow != null)
                        {
                            // Get the window handle from the client
                            IntPtr hWnd = new IntPtr( ((InteropCallback)callbackToUI).GetSessionMainWindow(sessionUniqueId) );

                            if (hWnd != IntPtr.Zero)
                            {
                                parentWnd = new Win32WindowHandle(hWnd);
                            }

                            MyTraceModuleController.TraceInformation("Picking the session's window as parent");
                        }
                        else
                        {
                            MyTraceModuleController.TraceError("Failed to set session's main window as parent");
                        }
                    }

                    // Fallback for every case that produced no handle: the desktop window returned
                    // by GetDesktopWindow.
                    if (parentWnd == null)
                    {
                        parentWnd = new Win32WindowHandle(UnsafeNativeMethods.GetDesktopWindow());

                        MyTraceModuleController.TraceError("Unable to find parent window.  Picking the Desktop as the parent");
                    }


                    // Create the manager object itself
                    switch (type)
                    {
                        // Every manager type gets the same session id, UI callback and parent
                        // window.
                        case ManagerCategory.USB:
                            opManager = new UsbManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.Display:
                            opManager = new DisplayManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.WC:
                            opManager = new WCManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.FileAccess:
                            opManager = new FileAccessManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.AudioAccess:
                            opManager = new AudioAccessManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.TWAINAccess:
                            opManager = new TWAINAccessManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.LocalIME:
                            opManager = new LocalIMEManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.Input:
                            opManager = new InputManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                        case ManagerCategory.ArtificialMonitorLayout:
                            opManager = new ArtificialMonitorLayoutManager(sessionUniqueId, (InteropCallback)callbackToUI, parentWnd);
                            break;
                    }

                    // A category not listed in the switch leaves opManager null, so nothing is
                    // created or stored.
                    if (null == opManager)
                    {
                        MyTraceModuleController.TraceError("Could not create manager");
                        return;
                    }

                    // Start a thread for managers that communicate with VD
                    if (opManager.ChannelName != Constants.VC_INVALID)
                    {
                        // A thread running RunAsync is created only when ChannelName is not
                        // Constants.VC_INVALID. For other managers opThread stays null, and null
                        // is what gets stored with them.
                        try
                        {
                            MyTraceModuleController.TraceInformation("Creating manager thread for communication: [ChannelName:{0}]", opManager.ChannelName);
                            opThread = new Thread(opManager.RunAsync);

                            MyTraceModuleController.TraceInformation("Starting manager thread");
                            opThread.Start();
                        }
                        catch (Exception e)
                        {
                            MyTraceModuleController.TraceError("Failed to start manager thread: {0}", e);
                            // The Thread constructor or Start may have thrown, and only a thread
                            // that actually started needs stopping. Stop is called first, then the
                            // thread gets 1500 ms to end before Abort.
                            if (opThread != null && opThread.IsAlive)
                            {
                                MyTraceModuleController.TraceInformation("Manager thread is still running, stopping it now");
                                // Tell the manager to stop virtual channel communication before the thread object is destroyed
                                if (opManager != null)
                                {
                                    opManager.Stop();
                                }

                                // Stop the thread so we don't leak resources now that we know the thread is running
                                if (!opThread.Join(1500))
                                {
                                    MyTraceModuleController.TraceError("Failed to stop manager thread.  Trying abort.");
                                    opThread.Abort();
                                }

                            }
                            // if the thread cannot be created, we need to clean up and bail
                            MyTraceModuleController.TraceInformation("Disposing of manager object");
                            // The manager is disposed and never added, so a failed thread start
                            // leaves the dictionary unchanged.
                            if (opManager != null)
                            {
                                opManager.Dispose();
                            }
                            return;
                        }

                    }

                    // If we got here, all is well and add it to the manager list
                    try
                    {
                        MyTraceModuleController.TraceInformation("Adding new manager to the list");
                        // The thread, which may be null, is stored with the manager so removal can
                        // join it later.
                        ManagerKey mgrKey = new ManagerKey(sessionUniqueId, type);
                        ManagerUnit mgrInstance = new ManagerUnit(opThread, opManager);
                        // Dictionary.Add throws ArgumentException if the same session id and
                        // category are already present. That exception is caught below, logged,
                        // and the new manager is stopped and disposed.
                        Managers.Add(mgrKey, mgrInstance);
                    }
                    catch (Exception e)
                    {
                        MyTraceModuleController.TraceError("Failed to add manager to the list: {0}", e);
                        // A rejected manager, for example a second one for the same session and
                        // category, is torn down in the same order RemoveManager uses: Stop, join
                        // for up to 1500 ms, Abort, then Dispose. The manager already in the
                        // dictionary keeps running.
                        opManager.Stop();
                        if (opThread != null && opThread.IsAlive && !opThread.Join(1500))
                        {
                            MyTraceModuleController.TraceError("Failed to stop manager thread.  Trying abort.");
                            opThread.Abort();
                        }
                        opManager.Dispose();
                    }

                }
            }
        }

        /// <summary>
        /// Builds a key from the session id and category and hands it to the private overload; a
        /// key with no entry is only logged.
        /// </summary>
        public void RemoveManager(Int32 sessionUniqueId, ManagerCategory type)
        {
            using (MyTraceModuleController.TraceEntryExit())
            {
                MyTraceModuleController.TraceInformation("Removing manager using category: [sessionId={0}, category={1}]", sessionUniqueId, type);

                lock (managerLock)
                {
                    ManagerKey key = new ManagerKey(sessionUniqueId, type);
                    RemoveManager(key);
                }
            }
        }

        /// <summary>
        /// Tears one manager down. The entry leaves the dictionary first, so the key is gone even
        /// if stopping or disposing fails later.
        /// </summary>
        private void RemoveManager(ManagerKey key)
        {
            using (MyTraceModuleController.TraceEntryExit())
            {
                MyTraceModuleController.TraceInformation("Removing manager using key: [ManagerKey='{0}']", key);

                lock (managerLock)
                {
                    if (null == Managers)
                    {
                        MyTraceModuleController.TraceError("Managers list is not initialized");
                        return;
                    }

                    // Check to see is key is one of our Managers' keys
                    if (!Managers.ContainsKey(key))
                    {
                        MyTraceModuleController.TraceError("Manager key not found in the list");
                        return;
                    }

                    // Read before Remove so the unit is still at hand for cleanup after the entry
                    // is gone.
                    ManagerUnit managerunit = Managers[key];

                    // Remove the manager key from the Dictionary
                    MyTraceModuleController.TraceInformation("Removing manager from list");
                    Managers.Remove(key);

                    // If it's null, pack it up and go home
                    if (null == managerunit)
                    {
                        MyTraceModuleController.TraceError("Manager unit is null");
                        return;
                    }

                    // Clean up resources if we reach this point
                    if (managerunit.ManagerObject != null)
                    {
                        // Stop it
                        MyTraceModuleController.TraceInformation("Stopping manager");
                        // Stop comes before the join so the manager is asked to finish before the
                        // 1500 ms wait begins.
                        managerunit.ManagerObject.Stop();
                    }
                    
                    if(managerunit.ManagerThread != null && managerunit.ManagerThread.IsAlive)
                    {
                        try
                        {
                            // Wait for the thread to end
                            MyTraceModuleController.TraceInformation("Waiting for manager thread to stop");
                            // Waits at most 1500 ms and aborts the thread if it is still running.
                            // Errors from Join or Abort are logged, and cleanup goes on to
                            // Dispose.
                            if(!managerunit.ManagerThread.Join(1500))
                            {
                                MyTraceModuleController.TraceError("Failed to stop manager thread.  Trying abort.");
                                managerunit.ManagerThread.Abort();
                            }
                        } 
                        catch(Exception e)
                        {
                            MyTraceModuleController.TraceError("Error while stopping manager thread: {0}", e);
                        }
                    }
      
                    if (managerunit.ManagerObject != null)
                    {
                        try
                        {
                            // Dispose of it
                            MyTraceModuleController.TraceInformation("Disposing of manager object");
                            // ManagerObject is cleared only after Dispose returns; if Dispose
                            // throws, the field keeps its value and the error is only logged.
                            managerunit.ManagerObject.Dispose();
                            managerunit.ManagerObject = null;
                        }
                        catch (Exception e)
                        {
                            MyTraceModuleController.TraceError("Error while disposing manager: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when Initialize has not run or no entry matches. The lock covers only the
        /// lookup, so the returned manager can later be removed and disposed by RemoveManager on
        /// another thread.
        /// </summary>
        public IManager GetManager(Int32 sessionUniqueId, ManagerCategory type)
        {
            MyTraceModuleController.TraceInformation("Getting manager: [sessionId={0}, category={1}]", sessionUniqueId, type);

            ManagerKey key = new ManagerKey(sessionUniqueId, type);
            IManager manager = null;

            lock (managerLock)
            {
                if (Managers != null && key != null)
                {
                    try
                    {
                        // A missing key makes the indexer throw KeyNotFoundException, which is
                        // logged as a warning and leaves manager null.
                        manager = Managers[key].ManagerObject;
                    }
                    catch (KeyNotFoundException e)
                    {
                        MyTraceModuleController.TraceWarning("Exception KeyNotFoundException occurred: {0}", e);
                    }
                }
                else
                {
                    MyTraceModuleController.TraceError("Controller::GetManager : Could not retrieve manager");
                }
            }

            return manager;
        }

        #endregion
    }
}
