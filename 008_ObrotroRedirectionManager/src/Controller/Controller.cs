/*
 * Keeps a lock-guarded dictionary of redirection managers, each paired with the thread it runs on
 * and keyed by session id plus manager category, and hands out or tears down these managers on
 * request. Initialize must run first: it stores the parent window handle and UI callback and
 * creates the dictionary. Until then, the remove methods trace an error and GetManager returns
 * null. GetManager reads entries, while RemoveManager and RemoveAll take an entry out and then
 * stop, join and dispose its manager, all under the single managerLock object.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;
using System.Windows.Forms;

using Obrotro.Diagnostics.Tracing;

using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.WPF.Util;

using Obrotro.RedirectionManager.Manager.CameraManager;

using ConfigurationManager;

namespace Obrotro.RedirectionManager.Controller
{
    public class Controller : IController
    {
        /// <summary>
        /// UI callback stored by Initialize; it stays null until then.
        /// </summary>
        IInteropCallback callbackToUI = null;
        /// <summary>
        /// Pairs a manager object with the thread running it, so removal can stop the object, wait
        /// for the thread and then dispose the object.
        /// </summary>
        private class ManagerUnit
        {
            private readonly Thread managerThread;
            /// <summary>
            /// Not readonly so that RemoveManager can set it to null after Dispose.
            /// </summary>
            private RedirectionManager.Manager.Common.RedirectionManagerBase managerObject;

            public ManagerUnit(Thread thread, RedirectionManager.Manager.Common.RedirectionManagerBase manager)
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

            public RedirectionManager.Manager.Common.RedirectionManagerBase ManagerObject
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
        /// Value key of session id and category with no Equals override of its own. The dictionary
        /// must therefore use EqualityComparer, so that separately created keys with equal values
        /// find the same entry, as GetManager and RemoveManager need.
        /// </summary>
        private class ManagerKey
        {
            protected readonly int sessionId;
            protected readonly ManagerCategory type;

            public ManagerKey(int id, ManagerCategory ty)
            {
                this.sessionId = id;
                this.type = ty;
            }

            public class EqualityComparer : IEqualityComparer<ManagerKey>
            {
                public bool Equals(ManagerKey lvalue, ManagerKey rvalue)
                {
                    // Two keys match only when both the session id and the category are equal.
                    return lvalue.sessionId.Equals(rvalue.sessionId) && lvalue.type.Equals(rvalue.type);
                }

                public int GetHashCode(ManagerKey value)
                {
                    // XOR of the two field hashes; equal keys always give equal hashes, and keys
                    // that collide are then told apart by Equals.
                    return value.sessionId.GetHashCode() ^
                           value.type.GetHashCode();
                }
            }

            /// <summary>
            /// Gives the text that RemoveManager writes into its trace messages.
            /// </summary>
            public override string ToString()
            {
                return "Session id " + sessionId.ToString() + ", Type " + type.ToString();
            }
        }
        /// <summary>
        /// Single lock guarding Managers; a C# lock is reentrant for the thread that holds it,
        /// which lets RemoveAll and the public RemoveManager call the private RemoveManager while
        /// already holding it.
        /// </summary>
        private readonly object managerLock = new object();
        /// <summary>
        /// Null until Initialize runs; each method that reads it checks for null first.
        /// </summary>
        private Dictionary<ManagerKey, ManagerUnit> Managers;

        private IntPtr parent = IntPtr.Zero;
        public IntPtr Parent { get => this.parent; set => this.parent = value; }

        /// <summary>
        /// Initialize the Controller, supply parent window and create list of Managers
        /// </summary>
        /// <param name="callbacks"></param>
        /// <param name="hWnd"></param>
        public void Initialize(IInteropCallback callbacks, IntPtr hWnd)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Parent Window: {0}", hWnd);
                Parent = hWnd;
                callbackToUI = callbacks;
                lock (managerLock)
                {
                    // Replaces any previous dictionary with an empty one that matches keys by
                    // value through ManagerKey.EqualityComparer.
                    Managers = new Dictionary<ManagerKey, ManagerUnit>(new ManagerKey.EqualityComparer());
                }
            }
        }

        /// <summary>
        /// Removes all managers
        /// </summary>
        public void RemoveAll()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                lock (managerLock)
                {
                    if (Managers == null)
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Managers list is not initialized");
                        return;
                    }

                    // The keys are copied first because RemoveManager deletes entries, and
                    // changing a dictionary while enumerating its Keys throws
                    // InvalidOperationException.
                    List<ManagerKey> managerKeys = Managers.Keys.ToList();
                    foreach (ManagerKey key in managerKeys)
                    {
                        RemoveManager(key);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a manager using session id and type.
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="type"></param>
        public void RemoveManager(int sessionUniqueId, ManagerCategory type)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Removing manager using category: [sessionId={0}, category={1}]",
                    sessionUniqueId,
                    type);
                lock (managerLock)
                {
                    // A freshly built key finds the stored entry because the comparer matches by
                    // value.
                    ManagerKey mkey = new ManagerKey(sessionUniqueId, type);
                    RemoveManager(mkey);
                }
            }
        }

        // Private API that locks the manager, use inside functions that have surrounding locks
        private void RemoveManager(ManagerKey key)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Removing manager using key: [ManagerKey='{0}']",
                    key);

                lock (managerLock)
                {
                    if (Managers == null)
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Managers list is not initialized");
                        return;
                    }

                    if (!Managers.ContainsKey(key))
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Manager key not found in the list");
                        return;
                    }

                    ManagerUnit managerUnit = Managers[key];
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Removing manager from list");
                    // The entry leaves the dictionary before shutdown begins, so GetManager
                    // returns null for this key while the manager is stopped and disposed.
                    Managers.Remove(key);

                    if (managerUnit == null)
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Manager unit is null");
                        return;
                    }

                    if (managerUnit.ManagerObject != null)
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Stopping manager");
                        // Stop runs before the thread join and before Dispose.
                        managerUnit.ManagerObject.Stop();
                    }

                    if (managerUnit.ManagerThread != null && managerUnit.ManagerThread.IsAlive)
                    {
                        try
                        {
                            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Waiting for manager thread to stop");
                            // Waits at most 1500 ms for the thread to end, and tries Abort only
                            // when that time passes; managerLock is held throughout, so GetManager
                            // and other callers block for up to that time.
                            if (!managerUnit.ManagerThread.Join(1500))
                            {
                                TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Failed to stop manager thread.  Trying abort.");
                                managerUnit.ManagerThread.Abort();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from Join or Abort are only traced, so removal still goes
                            // on to dispose the manager object.
                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Error while stopping manager thread: {0}", ex);
                        }
                    }

                    if (managerUnit.ManagerObject != null)
                    {
                        try
                        {
                            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Disposing of manager object");
                            // If Dispose throws, the exception is traced and ManagerObject keeps
                            // its reference.
                            managerUnit.ManagerObject.Dispose();
                            managerUnit.ManagerObject = null;
                        }
                        catch (Exception ex)
                        {
                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Error while disposing manager: {0}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the manager stored for the session id and category, or null when the dictionary
        /// is not initialized, the key is absent or the unit's object was set to null.
        /// </summary>
        public IManager GetManager(int sessionUniqueId, ManagerCategory type)
        {
            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Getting manager: [sessionId={0}, category={1}]",
                sessionUniqueId,
                type);

            ManagerKey mkey = new ManagerKey(sessionUniqueId, type);
            IManager manager = null;

            lock (managerLock)
            {
                if (Managers != null && mkey != null)
                {
                    try
                    {
                        // A missing key makes the indexer throw KeyNotFoundException, which is
                        // caught and traced as a warning, leaving manager null.
                        manager = Managers[mkey].ManagerObject;
                    }
                    catch (KeyNotFoundException ex)
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceWarning(new TC(), "Exception KeyNotFoundException occurred: {0}", ex);
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "Controller::GetManager : Could not retrieve manager");
                }
            }
            return manager;
        }
    }
}
