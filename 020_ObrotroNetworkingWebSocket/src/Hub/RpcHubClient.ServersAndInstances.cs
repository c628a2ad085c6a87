/*
 * Keeps this hub client's connections checked, tracks the servers list and its revision, and holds
 * a static registry of named client instances. CheckExistingConnectionsAsync sends
 * CheckConnectionAsync over each physical client connection, passes any returned servers list to
 * NewServersListAsync, and returns true when the client must reset. The servers list fields
 * (m_serversList, m_serversListRevision, m_serversListRevisionToFetch) and m_sequencedTimer are
 * shared state guarded by ThisLock. OnRefreshServersListAsync raises the revision to fetch and
 * schedules a timer run. RpcClient_RestartedAsync clears that state and builds a fresh timer.
 * Instances are stored as weak references keyed by exact type plus instance name.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Rpc.Attributes;
using Obrotro.Networking.WebSocket.Tracing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Hub
{
    public partial class RpcHubClient
    {
        #region IncomingConnectionIsNewer

        /// <summary>
        /// Decides whether an incoming connection replaces an existing one for the same host. A
        /// higher sequence wins outright; otherwise a later connect time wins. Equal sequence and
        /// equal time give false.
        /// </summary>
        protected bool IncomingConnectionIsNewer(string hostId, int existingConnectSequence, DateTime existingConnectTime, int incomingConnectSequence, DateTime incomingConnectTime)
        {
            Tracing.Log.Hub.TraceEntry(m_tcms, $"RpcHubClient.IsNewConnectSequence - [HostId={hostId}] [CurrentSequence={existingConnectSequence}, CurrentTime={existingConnectTime}] [IncomingSequence={incomingConnectSequence}, IncomingTime={incomingConnectTime}]");

            if (incomingConnectSequence > existingConnectSequence)
            {
                Tracing.Log.Hub.TraceExit(m_tcms, "RpcHubClient.IsNewConnectSequence - - Return true because incoming has higher sequence");
                return true;
            }

            // Time is compared even when the incoming sequence is lower. For example, existing
            // sequence 5 at 10:00 and incoming sequence 3 at 10:01 return true.
            if (incomingConnectTime > existingConnectTime)
            {
                Tracing.Log.Hub.TraceExit(m_tcms, "RpcHubClient.IsNewConnectSequence - Return true because incoming has newer time");
                return true;
            }

            Tracing.Log.Hub.TraceExit(m_tcms, "RpcHubClient.IsNewConnectSequence - Return false");
            return false;
        }

        #endregion

        #region Before/AfterCallingCheckConnection Hooks

        /// <summary>
        /// Empty hook that derived classes can override. It is called once per check round, before
        /// any connection is contacted, with the request that every connection in the round will
        /// share.
        /// </summary>
        internal virtual void BeforeCallingCheckConnection(RpcHubCheckConnectionRequest request)
        {
        }

        /// <summary>
        /// Empty hook called for each connection whose reply was not Reset, after its servers list
        /// and client count have been applied.
        /// </summary>
        internal virtual void AfterCallingCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionReply reply)
        {
        }

        #endregion

        #region CheckExistingConnections

        /// <summary>
        /// Returns true when the client must reset: either a server replied Reset, or a newer
        /// servers list revision was expected but no reply carried a list. Otherwise it returns
        /// false. Failed calls disconnect only their own connection and do not stop the round.
        /// </summary>
        private async Task<bool> CheckExistingConnectionsAsync(RpcHubCheckConnectionRequest rpcHubCheckConnectionRequest)
        {
            using (Tracing.Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.CheckExistingConnectionsAsync - Check existing connections"))
            {
                BeforeCallingCheckConnection(rpcHubCheckConnectionRequest);
                // we hold onto serversList because the
                // "m_serversListRevisionToFetch = 0" is used as a flag to say
                // CheckConnectionAsync has to update m_serversList so we
                // shouldn't apply the new servers' info to any
                // RpcHubConnection (well, we could but it would be a waste as
                // we would be wasting our time better if we just wait until we
                // get the new m_serversList).
                IReadOnlyDictionary<string, Uri>? serversList = null;
                // Set only after a non-Reset reply. If every call failed, the missing-list check
                // further down is skipped, so one bad round cannot clear the servers list.
                bool checkConnectionAsyncCalled = false;
                bool doReset = false;
                // Only physical client-side connections are contacted; virtual ones have no
                // channel of their own. Where captures the array m_connections refers to at this
                // point, so a concurrent swap does not change this round.
                foreach (RpcHubConnection rpcHubConnection in m_connections.Where(c=>!c.IsVirtual && c.IsClient))
                {
                    try
                    {
                        IRpcHubServer rpcHubServer = rpcHubConnection.GetChannel<IRpcHubServer>(RpcHubServerServiceId);
                        // Set right before each call so that this check uses
                        // CheckConnectionTimeout.
                        RpcContext.CallerSide.SendTimeout = m_clientOptions.CheckConnectionTimeout;
                        RpcHubCheckConnectionReply rpcHubCheckConnectionReply = await rpcHubServer.CheckConnectionAsync(rpcHubCheckConnectionRequest).ConfigureAwait(false);

                        // rpchubclient got reset 
                        if(rpcHubCheckConnectionReply.Status == RpcHubCheckConnectionStatus.Reset)
                        {
                            // The break skips the remaining connections. The gateway cleanup below
                            // still runs, and then the method returns true.
                            doReset = true;
                            Tracing.Log.Hub.TraceWarning(m_tcms, $"RpcHubClient.CheckExistingConnectionsAsync - [HostId='{rpcHubConnection.HostId}', ConnectionId='{rpcHubConnection.ConnectionId}', Status={rpcHubCheckConnectionReply.Status}]");
                            break;
                        }
                        else
                        {
                            Tracing.Log.Hub.TraceInformation(m_tcms, $"RpcHubClient.CheckExistingConnectionsAsync - [HostId='{rpcHubConnection.HostId}', ConnectionId='{rpcHubConnection.ConnectionId}', Status={rpcHubCheckConnectionReply.Status}]");

                            if (rpcHubCheckConnectionReply.ServersList != null)
                            {
                                // The request object is shared by the whole loop. Advancing its
                                // revision means later connections in this round report the list
                                // just received instead of the old revision.
                                await NewServersListAsync(rpcHubConnection, rpcHubCheckConnectionReply.ServersList, rpcHubCheckConnectionReply.ServersListRevisionNumber).ConfigureAwait(false);
                                serversList = rpcHubCheckConnectionReply.ServersList;
                                rpcHubCheckConnectionRequest.ServersListRevisionNumber = rpcHubCheckConnectionReply.ServersListRevisionNumber;
                            }

                            // Each successful reply records its connected-client count.
                            m_connectedClients.Record(rpcHubCheckConnectionReply.ConnectedClients);
                            AfterCallingCheckConnection(rpcHubConnection, rpcHubCheckConnectionReply);
                            checkConnectionAsyncCalled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures after disposal are expected and are not logged.
                        if (!IsDisposed)
                        {
                            // A connection that is already closing is only logged as a warning. An
                            // open connection that failed is logged as an error and then
                            // disconnected with the exception message.
                            if (rpcHubConnection.Connection.IsClosedOrClosing)
                                Tracing.Log.Hub.TraceWarning(
                                    new TC(m_tcms) { { "*Event" }, { "EventName", "CheckConnectionAsyncFailed" } },
                                    $"RpcHubClient.CheckExistingConnectionsAsync - [HostId='{rpcHubConnection.HostId}', ConnectionId='{rpcHubConnection.ConnectionId}'] Disconnected");
                            else
                            {
                                Tracing.Log.Hub.TraceError(
                                    new TC(m_tcms) { { "*Event" }, { "EventName", "CheckConnectionAsyncFailed" } },
                                    $"RpcHubClient.CheckExistingConnectionsAsync - [HostId='{rpcHubConnection.HostId}', ConnectionId='{rpcHubConnection.ConnectionId}'] Error: {ex}");

                                try
                                {
                                    await rpcHubConnection.Connection.DisconnectAsync(ex.Message).ConfigureAwait(false);
                                }
                                catch (Exception ex2)
                                {
                                    // A failure to disconnect is logged only. The loop carries on
                                    // with the next connection.
                                    if (!IsDisposed)
                                        Tracing.Log.Hub.TraceError(m_tcms, $"RpcHubClient.CheckExistingConnectionsAsync - Error attempting to disconnect [{rpcHubConnection}]:{Environment.NewLine}{ex2}");
                                }
                            }
                        }
                    }
                }

                // Only gateway clients have virtual connections. This finds virtual connections
                // that are still open while their gateway connection is closed.
                if (m_isGatewayClient)
                {
                    // As of today (16-Aug-2021) we delete Virtual RpcHubConnections only
                    // when parent connection (gateway connection) gets disconnected.
                    var danglingConnections = m_connections.Where(c => c.IsVirtual && !c.IsClosedOrClosing && c.Gateway.IsClosedOrClosing).ToVector();
                    // The snapshot is acted on ten seconds later. Each connection is checked again
                    // there, so any that closed in the meantime are skipped.
                    if (danglingConnections.Length > 0)
                    {
                        // Do this after ten seconds to let any other process update its state
                        StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(Rpc.Constants.TimeSpanTenSeconds,
                            _ =>
                            {
                                foreach (var dc in danglingConnections)
                                {
                                    try
                                    {
                                        if (!dc.IsClosedOrClosing)
                                        {
                                            // This code should be normally unreachable.
                                            Tracing.Log.Hub.TraceWarning(new TC(m_tcms) { { "*Event" }, { "Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A" } },
                                                $"RpcHubClient.CheckExistingConnectionsAsync - UNEXPECTED: Removing dangling Virtual connection [HostId='{dc.HostId}', ConnectionId='{dc.ConnectionId}']");
                                            // Blocks the scheduler callback until the disconnect
                                            // completes. Exceptions are caught just below, so one
                                            // failure does not stop the rest.
                                            dc.Connection.DisconnectAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!IsDisposed)
                                            Tracing.Log.Hub.TraceError(m_tcms, $"RpcHubClient.CheckExistingConnectionsAsync - Error attempting to disconnect [{dc}]:{Environment.NewLine}{ex}");
                                    }
                                }
                            });
                    }
                }
                if (doReset)
                {
                    return true;
                }
                else
                {
                    // With a new list, each listed host that has a non-virtual connection gets its
                    // RequestUri replaced. Hosts with no connection are ignored, and connections
                    // whose host is absent from the list keep their URI.
                    if (serversList != null)
                    {
                        foreach (var kvp in serversList)
                        {
                            if (m_connectionsByHostId.TryGetValue(kvp.Key, out var c))
                            {
                                if (!c.IsVirtual)
                                {
                                    c.RequestUri = kvp.Value;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (checkConnectionAsyncCalled)
                        {
                            // Example: the revision to fetch is 7, the request ended at 5, and no
                            // reply carried a list. Both revisions are zeroed and the list is
                            // dropped, so the next fetch starts from scratch, and true is
                            // returned.
                            if (rpcHubCheckConnectionRequest.ServersListRevisionNumber < m_serversListRevisionToFetch)
                            {  
                                lock (ThisLock)
                                {
                                    m_serversListRevisionToFetch = m_serversListRevision = 0;
                                    m_serversList = null;
                                }
                                Tracing.Log.Hub.TraceWarning(m_tcms, $"RpcHubClient.CheckExistingConnectionsAsync - ServersList was expected but never retrieved.");
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached after a normal round, including one in which every call failed.
            return false;
        }

        /// <summary>
        /// Stores the list and its revision under ThisLock. The revision to fetch only moves
        /// upward, so a pending higher revision is not lowered. The event is awaited after the lock
        /// is released, because C# does not allow await inside a lock.
        /// </summary>
        private async Task NewServersListAsync(RpcHubConnection rpcHubConnection, IReadOnlyDictionary<string, Uri> serversList, long serversListRevision)
        {
            lock (ThisLock)
            {
                m_serversListRevision = serversListRevision;
                m_serversList = serversList;
                // It is not 100% sure that we have to set m_serversListRevisionToFetch to serversListRevision but it
                // seems reasonable that it is the right thing to do, particularly in situations where multiple reply calls to
                // CheckConnectionAsync are simultaneously processed.
                if (serversListRevision > m_serversListRevisionToFetch)
                    m_serversListRevisionToFetch = serversListRevision;
            }

            // The doubled braces are literal braces in the format string. Each entry is printed as
            // { 'hostId', 'uri' } on its own indented line.
            string traceMsg = string.Format(CultureInfo.InvariantCulture, "RpcHubClient.NewServersList - [Count={0}, Revision={1}]" + Environment.NewLine +
                "{{" + Environment.NewLine +
                "   {2}" + Environment.NewLine +
                "}}" + Environment.NewLine +
                "Received from: [{3}]",
                serversList.Count, serversListRevision, string.Join("," + Environment.NewLine + "   ", serversList.Select(item => string.Format(CultureInfo.InvariantCulture, "{{ '{0}', '{1}' }}", item.Key, item.Value))), rpcHubConnection);
            Tracing.Log.Hub.TraceInformation(m_tcms, traceMsg);

            await OnServersListReceivedAsync(new RpcHubServersListReceivedEventArgs(rpcHubConnection, serversList, serversListRevision)).ConfigureAwait(false);
        }

        #endregion

        #region OnRefreshServersListAsync

        /// <summary>
        /// Schedules a fetch only when newRevision is above both the held revision and the pending
        /// one, and a timer exists. Example: held 3, pending 4. A new revision of 5 sets pending to
        /// 5 and schedules a run; a new revision of 4 does nothing. It returns the held revision,
        /// not the new one.
        /// </summary>
        private Task<long> OnRefreshServersListAsync(RpcHubConnection from, long newRevision, TimeSpan delay, bool force)
        {
            lock (ThisLock)
            {
                // Forcing clears the known and pending revisions, so any positive new revision passes the check
                // below even if it equals the current one.
                if (force)
                    m_serversListRevisionToFetch = m_serversListRevision = 0L;

                if (newRevision > m_serversListRevision && (newRevision > m_serversListRevisionToFetch) && (m_sequencedTimer != null))
                {
                    Tracing.Log.Hub.TraceInformation(m_tcms, $"RpcHubClient.OnRefreshServersListAsync - [From='{from.HostId}', CurrentRevision={m_serversListRevision}, RevisionToFetch={m_serversListRevisionToFetch}, NewRevision={newRevision}, Force={force}]");
                    m_serversListRevisionToFetch = newRevision;

                    Tracing.Log.Hub.TraceInformation(m_tcms, "RpcHubClient.OnRefreshServersListAsync - Scheduling timer run...");

                    // The timer run is started on the thread pool rather than awaited, so the lock
                    // is held only while the run is scheduled. restart: false keeps the current
                    // interval sequence.
                    _ = Task.Run(() => m_sequencedTimer.ScheduleInAsync(delay, restart: false, forceCheck: true));
                }

                // Returns the revision held at this moment. It reads 0 right after a forced call.
                return Task.FromResult(m_serversListRevision);
            }
        }

        #endregion

        #region Shuffle (of an array)

        /// <summary>
        /// Shuffles in place with a Fisher–Yates pass from the last index down. Arrays of length 0
        /// or 1 are left as they are. For length 3, first k is drawn from 0..2 and swapped with
        /// index 2, then k from 0..1 is swapped with index 1. Because k can equal n, an element may
        /// stay where it is.
        /// </summary>
        private static void Shuffle(RpcHubUriInfo[] list)
        {
            int n = list.Length - 1;
            if (n >= 1)
            {
                do
                {
                    int k = s_rng.Next(0, n + 1);
                    RpcHubUriInfo temp = list[n];
                    list[n] = list[k];
                    list[k] = temp;
                } while (--n > 0);
            }
        }

        #endregion

        #region Resetting logic

        /// <summary>
        /// Runs when the underlying RPC client restarts. It forgets the servers list and all
        /// connections, builds a new SequencedTimer (the configured sequencer or a Fibonacci one),
        /// subscribes its dispatch handler, and schedules an immediate run. ThisLock is taken
        /// before m_connectionsByHostId.
        /// </summary>
        private Task RpcClient_RestartedAsync(EventArgs e)
        {
            using (Tracing.Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.RpcClient_RestartedAsync"))
            { 
                lock (ThisLock)
                {
                    m_serversListRevisionToFetch = m_serversListRevision = 0;
                    m_serversList = null;
                    lock (m_connectionsByHostId)
                    {
                        m_connectionsByHostId.Clear();
                        // Publishes an empty array atomically for readers that enumerate
                        // m_connections without a lock, such as the check loop.
                        Interlocked.Exchange(ref m_connections, Array.Empty<RpcHubConnection>());
                    }
                    m_sequencedTimer = new SequencedTimer(m_clientOptions.CheckConnectionsIntervalSequencer ?? new FibonacciIntervalSequencer(), m_tcms);
                    m_sequencedTimer.DispatchAsync += OnSequencedTimerAsync;

                    Tracing.Log.Hub.TraceInformation(m_tcms, "RpcHubClient.RpcClient_RestartedAsync - Scheduling timer run...");

                    // TimeSpan.Zero with restart: true starts the interval sequence over and
                    // checks at once.
                    _ = Task.Run(() => m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, restart: true, forceCheck: true));
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A network address change triggers an immediate check with a restarted interval sequence.
        /// Before the first restart m_sequencedTimer is null, so nothing is scheduled.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object? sender, EventArgs eventArgs)
        {
            using (Tracing.Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.NetworkChange_NetworkAddressChanged"))
            {
                lock (ThisLock)
                {
                    if (m_sequencedTimer != null)
                    {
                        Tracing.Log.Hub.TraceInformation(m_tcms, "RpcHubClient.NetworkChange_NetworkAddressChanged - Scheduling timer run...");

                        _ = Task.Run(() => m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, restart: true, forceCheck: true));
                    }
                }
            }
        }

        #endregion

        #region RpcHubClient instances management (group of protected static members)
        /// <summary>
        /// Returns the live instance registered under this exact type and name and adds a reference
        /// to it. Otherwise it calls the factory inside the lock and stores the result, which also
        /// replaces a dead entry. Example key: the assembly-qualified name of T followed by ",
        /// InstanceName=main". Because the factory runs under s_instances, other registry calls
        /// wait for it.
        /// </summary>
        protected static T GetInstance<T>(string instanceName, Func<T> newInstance) where T : RpcHubClient
        {
            if (instanceName == null) throw new ArgumentNullException(nameof(instanceName));
            if (newInstance == null) throw new ArgumentNullException(nameof(newInstance));

            var wcKey = typeof(T).AssemblyQualifiedName + ", InstanceName=" + instanceName;

            lock (s_instances)
            {
                if (s_instances.TryGetValue(wcKey, out var wr) && wr.IsAlive)
                {
                    var ji = (T)wr.Target;
                    ji.AddRef();
                    return ji;
                }
                else
                {
                    var ngc = newInstance();
                    // Only the exact type is accepted. A derived instance would be stored under
                    // the key of T and would not be matched by GetInstances of its own type.
                    if (ngc.GetType() != typeof(T))
                        throw new InvalidOperationException("Plymorphism not allowed. Instance must be of exactly the same type as typeof(T).");

                    // The registry holds only a weak reference (trackResurrection true), so it
                    // does not keep an instance alive.
                    s_instances[wcKey] = new WeakReference(ngc, true);
                    return ngc;
                }
            }
        }

        /// <summary>
        /// Atomic increment. RestartOwner does nothing while the count is zero.
        /// </summary>
        public void AddRef()
        {
            Interlocked.Increment(ref m_refCount);
        }

        /// <summary>
        /// Matches the name across every registered type using the key suffix. If several types
        /// share a name, it returns whichever live entry the enumeration yields first. No reference
        /// is added.
        /// </summary>
        public static RpcHubClient? LookupInstance(string instanceName)
        {
            var instanceNameKeySuffix = ", InstanceName=" + instanceName;

            lock (s_instances)
            {
                return
                    s_instances.
                    Where(item => item.Key.EndsWith(instanceNameKeySuffix, StringComparison.Ordinal) && (item.Value.IsAlive)).
                    Select(item => (RpcHubClient)item.Value.Target).
                    FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns an existing instance of type T matching the specified pattern.
        /// </summary>
        /// <typeparam name="T">A RpcHubClient-derived class.</typeparam>
        /// <param name="instanceName">Instance name.</param>
        public static T? LookupInstance<T>(string instanceName) where T : RpcHubClient
        {
            // Builds the same key as GetInstance, so only an exact-type match is found. No
            // reference is added.
            var wcKey = typeof(T).AssemblyQualifiedName + ", InstanceName=" + instanceName;

            lock (s_instances)
            {
                if (s_instances.TryGetValue(wcKey, out var wr) && wr.IsAlive)
                    return (T)wr.Target;
                else
                    return default;
            }
        }
        public static RpcHubClient[] GetInstances()
        {
            lock (s_instances)
            {
                // Dead weak references are skipped but not removed from the registry.
                return s_instances.Where(item => item.Value.IsAlive).Select(item => (RpcHubClient)item.Value.Target).ToVector();
            }
        }

        public static T[] GetInstances<T>() where T : RpcHubClient
        {
            lock (s_instances)
            {
                // Compares exact runtime types, so instances of classes derived from T are
                // excluded. This matches the rule in GetInstance.
                return s_instances.Where(item => item.Value.IsAlive && item.Value.Target.GetType() == typeof(T)).Select(item => (T)item.Value.Target).ToVector();
            }
        }
        #endregion


        #region RpcHubClient Rpc object singleton management (group of protected members)

        /// <summary>
        /// Restarts RpcHubClient.
        /// </summary>
        /// <param name="state">We use this method as a queue work item so its signature is dictated by .NET.</param>
        protected void RestartOwner(object? state)
        {
            using (Tracing.Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.ReStartOwner"))
            {
                try
                {
                    // With no references held, the restart is skipped.
                    if (m_refCount == 0)
                        return;

                    var rpcClient = m_rpcClient;
                    // The field is read once into a local, so the null check and the call use the
                    // same object. The call blocks until the restart finishes, and any exception
                    // is only logged because this runs as a work item.
                    rpcClient?.RestartAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Tracing.Log.Hub.TraceError(m_tcms, $"RpcHubClient.ReStartOwner - Error: {ex}");
                }
            }
        }

        #endregion
    }
}
