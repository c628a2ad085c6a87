/*
 * Starts the hub client and tracks its live hub connections as the underlying RPC client reports
 * connect, connected and disconnect events. The first start, or a restart after a completed stop,
 * waits for any stop to finish, clears the stop marker and copies client options into the RPC
 * options, including the thread pools and the encoders factory. The connecting handler wraps each
 * new RPC connection in a hub connection and keys it by host id, replacing and closing any older
 * connection to the same host. The connected and disconnected handlers read what the connecting
 * step left in the accept tag and on the connection's Tag. The disconnect handler also computes
 * the reconnect delay and hands it to the sequenced timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Extensions;
using Obrotro.Networking.WebSocket.Resources;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Rpc.Encoding;
using Obrotro.Networking.WebSocket.Tracing;
using Obrotro.Serialization;

namespace Obrotro.Networking.WebSocket.Hub
{
    public partial class RpcHubClient : IDisposable, IAsyncDisposable, IHaveRpcRequestReplyInspectors
    {
        /// <summary>
        /// Returns a finished task at once when the stop marker is null, which means the client is
        /// already running. Otherwise the start work runs on the thread pool, and any exception
        /// there disposes the client and faults the returned task.
        /// </summary>
        protected virtual Task EnsureStartedAsync()
        {
            lock (ThisLock)
            {
                // This unlocked-path check avoids a thread-pool hop on the common already-started
                // case; the same check is repeated inside the task because another caller may have
                // started the client in between.
                if (m_internalStopAsyncTask == null)
                    return Task.CompletedTask;
            }
            return Task.Run(
                () =>
                {
                    try
                    {
                        lock (ThisLock)
                        {
                            if (m_internalStopAsyncTask == null)
                                return Task.CompletedTask;
                            // Blocks until the pending stop task ends and takes its boolean
                            // result. MarkAsStarted then throws unless that task has run to
                            // completion.
                            bool wasAlreadyStarted = m_internalStopAsyncTask.ConfigureAwait(false).GetAwaiter().GetResult();
                            // Clearing the stop marker here makes later EnsureStartedAsync calls
                            // take the fast path. The options below are still built while ThisLock
                            // is held.
                            MarkAsStarted();
                            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.BeforeStartAsync"))
                            {
                                m_connectedClients = new MovingAverage(10);
                                // These client options are copied into the RPC options on every
                                // start, so changes made while the client is stopped take effect
                                // on the next start.
                                m_rpcOptions.BytesEnabled = m_clientOptions.BytesEnabled;
                                m_rpcOptions.MaxBatchSize = m_clientOptions.MaxBatchSize;
                                m_rpcOptions.MaxPendingAcks = m_clientOptions.MaxPendingAcks;
                                m_rpcOptions.SendMultipleAcks = m_clientOptions.SendMultipleAcks;
                                m_rpcOptions.DumpSerialization = m_clientOptions.DumpSerialization;
                                // A dispatch pool that is already set is kept. Otherwise
                                // MaxDispatchConcurrency picks the pool: -1 gives the shared
                                // static CLR pool, 0 an unbounded pool, and any other value, for
                                // example 4, a bounded pool of that many threads using the idle
                                // time option.
                                if (m_rpcOptions.DispatchThreadPool == null)
                                {
                                    if (m_clientOptions.MaxDispatchConcurrency == -1)
                                        m_rpcOptions.DispatchThreadPool =
                                            StaticClrDispatchThreadPool.Instance;
                                    else if (m_clientOptions.MaxDispatchConcurrency == 0)
                                        m_rpcOptions.DispatchThreadPool =
                                            DefaultUnbondedDispatchThreadPool.GetInstance();
                                    else
                                        m_rpcOptions.DispatchThreadPool =
                                            DefaultBondedDispatchThreadPool.GetInstance(
                                                m_clientOptions.MaxDispatchConcurrency,
                                                m_clientOptions.MaxDispatchThreadIdleTime);
                                }

                                if (m_clientOptions.FavorSynchronousOutbound)
                                {
                                    // Only when the send and streaming queue slots don't already
                                    // share the dispatch pool are both pointed at it. Each slot
                                    // that now holds the pool takes its own reference if the pool
                                    // is reference counted, which is why AddRef is called twice.
                                    if (m_clientOptions.MaxDispatchConcurrency >= 0 ||
                                        m_rpcOptions.DispatchThreadPool != null)
                                    {
                                        if (!ReferenceEquals(m_rpcOptions.StreamingQueueThreadPool,
                                                m_rpcOptions.SendQueueThreadPool) ||
                                            !ReferenceEquals(m_rpcOptions.SendQueueThreadPool,
                                                m_rpcOptions.DispatchThreadPool))
                                        {
                                            m_rpcOptions.SendQueueThreadPool =
                                                m_rpcOptions.DispatchThreadPool;
                                            m_rpcOptions.StreamingQueueThreadPool =
                                                m_rpcOptions.DispatchThreadPool;
                                            var refCountedDisposable =
                                                m_rpcOptions.DispatchThreadPool as
                                                    IRefCountedDisposable;
                                            if (refCountedDisposable != null)
                                            {
                                                refCountedDisposable.AddRef();
                                                refCountedDisposable.AddRef();
                                            }
                                        }
                                    }
                                }


                                // A factory supplied through the options is kept as it is. Only a
                                // missing one is created from the client's encoding type and
                                // compression level.
                                if (m_rpcOptions.EncodersFactory == null)
                                {
                                    using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.EnsureStartedAsync - Calling CreateDefaultEncodersFactory... [EncodersFactory {0} null] [isRestarting={1}]",
                                        m_rpcOptions.EncodersFactory == null ? "==" : "!=", wasAlreadyStarted) )
                                        m_rpcOptions.CreateDefaultEncodersFactory(m_clientOptions.EncodingType, m_clientOptions.CompressionLevel);
                                }
                                else
                                {
                                    Log.Hub.TraceVerbose(m_tcms,$"RpcHubClient.EnsureStartedAsync - CreateDefaultEncodersFactory skipped. [Options.EncodersFactory != null && isRestarting == false]");
                                }
                                // Runs whether the factory was created above or supplied, so it is
                                // initialised on every start.
                                m_rpcOptions.InitEncodersFactory();
                            }
                        }
                        return Task.CompletedTask;
                    }
                    catch
                    {
                        // Disposing before rethrowing leaves a start that failed half-way in the
                        // disposed state, not partly configured.
                        Dispose();
                        throw;
                    }
                });
        }

        /// <summary>
        /// Moves the client from stopped to running by clearing the stop marker. It throws if the
        /// client is already running or if the stop task hasn't run to completion. It returns true
        /// when the client had been disposed, in which case the disposed flag is cleared and the
        /// object is re-registered for finalization so it can be used again.
        /// </summary>
        protected bool MarkAsStarted()
        {
            bool wasAlreadyStarted = false;
            lock (ThisLock)
            {
                if (m_internalStopAsyncTask == null)
                    throw new InvalidOperationException(MainResources.DatagramClient_Exception_AlreadyStarted);
                if (m_internalStopAsyncTask.Status != TaskStatus.RanToCompletion)
                    throw new InvalidOperationException(
                        MainResources.DatagramClient_Exception_StopAsyncInProgress);
                if (m_isDisposed)
                {
                    wasAlreadyStarted = true;
                    m_isDisposed = false;
                    GC.ReRegisterForFinalize(this);
                }
                m_internalStopAsyncTask = null;
            }
            return wasAlreadyStarted;
        }

        /// <summary>
        /// Runs before the connected event. It builds the hub connection from the server's accept
        /// data and the connect tag's sequence and time, then publishes it under its host id. It
        /// also leaves it in the accept tag for RpcClient_ClientConnectedAsync, and any error is
        /// logged and rethrown.
        /// </summary>
        private Task RpcClient_ClientConnectingAsync(RpcClientConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.RpcClient_ClientConnectingAsync"))
            {
                try
                {
                    // Both casts throw if the server accept data or the connect tag are of other
                    // types. The outer catch then logs and rethrows.
                    var serverAcceptData = (RpcHubAcceptData) eventArgs.AcceptData;
                    var clientConnectingEventArgs =
                        (RpcHubClientConnectingEventArgs) eventArgs.ConnectTag;
                    RpcHubConnection newHubConnection = new RpcHubConnection(
                        RpcHubVersionFromString(serverAcceptData.RpcHubVersion), this, eventArgs.Connection,
                        serverAcceptData.HostId, eventArgs.RequestUri,
                        (DynamicProperties) serverAcceptData.ConnectionProperties, clientConnectingEventArgs.ConnectSequence, clientConnectingEventArgs.ConnectTime);
                    // The disconnect handler finds the hub connection through this Tag. A Tag that
                    // is still null there means the connection never got this far.
                    eventArgs.Connection.Tag = newHubConnection;
                    Log.Hub.TraceInformation(m_tcms,
                        "RpcHubClient.RpcClient_ClientConnectingAsync - [HostId='{0}', ConnectionId='{1}', Uri='{2}']",
                        newHubConnection.HostId, newHubConnection.ConnectionId, newHubConnection.RequestUri);
                    var acceptTag = (RpcHubClientAcceptTag) eventArgs.AcceptTag;
                    long connectionsRevision;
                    RpcHubConnection replacedConnection;
                    // The revision bump, the replacement and the add all happen under one lock. A
                    // reader therefore never sees two connections for one host, and each publish
                    // gets a higher revision than the one before.
                    lock (m_connectionsByHostId)
                    {
                        // Each connect or removal raises the revision by one. The value is stored
                        // in the accept tag and passed on to the connected event.
                        connectionsRevision = ++m_connectionsRevision;
                        acceptTag.ConnectionsRevision = connectionsRevision;
                        if (m_connectionsByHostId.TryGetValue(newHubConnection.HostId,
                                out RpcHubConnection existingRpcHubConnection))
                        {
                            m_connectionsByHostId.TryRemove(newHubConnection.HostId, out replacedConnection);
                            // m_connections is an array snapshot of the dictionary, swapped whole
                            // so readers that don't lock still see a complete array. It is rebuilt
                            // after the removal and again after the add.
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                            // The old connection is marked as replaced before it is closed, so its
                            // own disconnect event takes the already-replaced branch and leaves
                            // the new entry alone.
                            existingRpcHubConnection.MarkAsReplaced(newHubConnection, acceptTag.ConnectionsRevision);
                            acceptTag.ReplacedConnectionId = existingRpcHubConnection.ConnectionId;
                            Log.Hub.TraceWarning(m_tcms,
                                "RpcHubClient.RpcClient_ClientConnectingAsync - Existing connection found for HostId '{0}': [ConnectionId='{1}'] " +
                                "being replaced by: [ConnectionId='{2}'] ConnectionsRevision={3}",
                                newHubConnection.HostId, acceptTag.ReplacedConnectionId,
                                newHubConnection.ConnectionId, acceptTag.ConnectionsRevision);
                            // The old connection is closed in the background with the send
                            // timeout. The continuation runs only on a fault or cancellation: it
                            // waits on the task to surface the exception and logs it unless the
                            // client is disposed.
                            Task.Run(
                                    () => existingRpcHubConnection.Connection.DisconnectAsync(
                                        DisconnectedReason.LocalClose,
                                        m_clientOptions.SendTimeout))
                                .ContinueWith(
                                    task =>
                                    {
                                        try
                                        {
                                            if (task.IsFaulted || task.IsCanceled)
                                                task.Wait();
                                        }
                                        catch (Exception e)
                                        {
                                            if (!IsDisposed)
                                                Log.Hub.TraceError(m_tcms,
                                                    "RpcHubClient.RpcClient_ClientConnectingAsync - Error attempting to disconnect [{0}]:" +
                                                    Environment.NewLine + "{1}", existingRpcHubConnection, e);
                                        }
                                    }, CancellationToken.None,
                                    TaskContinuationOptions.ExecuteSynchronously |
                                    TaskContinuationOptions.NotOnRanToCompletion,
                                    TaskScheduler.Default);
                        }

                        m_connectionsByHostId.TryAdd(newHubConnection.HostId, newHubConnection);
                        Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                    }

                    // Properties the server sent with its accept are delivered on a separate task,
                    // so the connecting step doesn't wait on property handlers.
                    if (serverAcceptData.Properties != null)
                        Task.Run(() => OnPropertiesReceivedOneWayAsync(newHubConnection, (DynamicProperties) serverAcceptData.Properties,
                            PropertiesReceivedScenario.OnConnected));
                    // When a server list is configured and has an entry for this host id, that URI
                    // replaces the URI the request was made to.
                    if ((m_serversList != null) &&
                        m_serversList.TryGetValue(newHubConnection.HostId, out Uri connectionUri))
                    {
                        var originalRequestUri = newHubConnection.RequestUri;
                        newHubConnection.RequestUri = connectionUri;
                    }

                    // Hands the finished hub connection to RpcClient_ClientConnectedAsync through
                    // the accept tag.
                    acceptTag.RpcHubConnection = newHubConnection;
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                        Log.Hub.TraceError(m_tcms, "RpcHubClient.RpcClient_ClientConnectingAsync - Error: {0}", e);
                    throw;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises the hub's connected event with the connection, the accepted event args, the
        /// revision and the id of any replaced connection. For a gateway connection it then records
        /// that connection and builds the call-balancing connection over it.
        /// </summary>
        private async Task RpcClient_ClientConnectedAsync(RpcClientConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.RpcClient_ClientConnectedAsync"))
            {
                RpcHubClientAcceptTag acceptTag = (RpcHubClientAcceptTag) eventArgs.AcceptTag;
                RpcHubConnection newHubConnection = acceptTag.RpcHubConnection;
                await OnClientConnectedAsync(new RpcHubClientConnectedEventArgs(newHubConnection,
                    acceptTag.RpcHubClientConnectionAcceptedEventArgs, acceptTag.ConnectionsRevision, acceptTag.ReplacedConnectionId)).ConfigureAwait(false);
                if (newHubConnection.IsGatewayClient)
                {
                    // A later gateway connection simply overwrites the earlier one here. The
                    // disconnect handler clears this field only if it still holds the connection
                    // that went away.
                    Interlocked.Exchange(ref m_gatewayConnection, newHubConnection);
                    RpcConnection connection = newHubConnection.Connection;
                    // The virtual transport wraps the real connection and is initialised with its
                    // connection id. The virtual RpcConnection reuses the owner, bytes setting and
                    // connection id, so calls over it travel on the gateway connection.
                    var rpcWebSocketTransport = new RpcVirtualTransport(connection);
                    rpcWebSocketTransport.InitHeader(connection.ConnectionId);
                    rpcWebSocketTransport.GatewayFlags |= 4;
                    var virtualConnection = new RpcConnection(connection.m_owner, connection.BytesEnabled, true,
                        connection.ConnectionId, rpcWebSocketTransport);
                    // The call-balancing hub connection copies host id, URI, version, sequence and
                    // connect time from the gateway connection but carries no connection
                    // properties. It is stored separately and is not added to
                    // m_connectionsByHostId.
                    RpcHubConnection callBalancingConnection = new RpcHubConnection(newHubConnection.RpcHubVersion, this,
                        virtualConnection, newHubConnection.HostId,
                        newHubConnection.RequestUri, null, newHubConnection.ConnectSequence, newHubConnection.ConnectTime);
                    virtualConnection.Tag = callBalancingConnection;
                    Interlocked.Exchange(ref m_callBalancingConnection, callBalancingConnection);
                }
            }
        }

        /// <summary>
        /// Removes the hub connection from the host-id map unless it was already replaced, and for
        /// a gateway connection drops the virtual connections routed through it. It then raises the
        /// disconnected event and schedules a reconnect attempt on the sequenced timer. Errors are
        /// logged rather than rethrown, and the exit trace always runs.
        /// </summary>
        private async Task RpcClient_ClientDisconnectedAsync(RpcClientDisconnectedEventArgs eventArgs)
        {
            try
            {
                try
                {
                    RpcHubConnection rpcHubConnection = ((RpcHubConnection) eventArgs.Connection.Tag);
                    Log.Hub.TraceEntry(m_tcms, "RpcHubClient.RpcClient_ClientDisconnectedAsync - [{0}]", rpcHubConnection);
                    RpcHubConnection[] disconnectedConnections;
                    long connectionsRevision;
                    lock (m_connectionsByHostId)
                    {
                        // Returning here still runs the finally block, so the exit trace is logged
                        // even for a connection that never finished connecting.
                        if (rpcHubConnection == null) // still in process of connecting...
                            return;
                        if (rpcHubConnection.GetReplacedBy() == null)
                        {
                            if (m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId,
                                    out RpcHubConnection existingRpcHubConnection))
                            {
                                // Whether or not the map holds this same instance, the host's
                                // entry is removed. Exchange returns the previous snapshot, which
                                // still includes the disconnected connection and all connections
                                // that were routed through it.
                                if (ReferenceEquals(existingRpcHubConnection, rpcHubConnection))
                                {
                                    m_connectionsByHostId.TryRemove(rpcHubConnection.HostId,
                                        out existingRpcHubConnection);
                                    disconnectedConnections = Interlocked.Exchange(ref m_connections,
                                        m_connectionsByHostId.Select(i => i.Value).ToArray());
                                    connectionsRevision = ++m_connectionsRevision;
                                }
                                else
                                {
                                    m_connectionsByHostId.TryRemove(rpcHubConnection.HostId,
                                        out existingRpcHubConnection);
                                    disconnectedConnections = Interlocked.Exchange(ref m_connections,
                                        m_connectionsByHostId.Select(i => i.Value).ToArray());
                                    connectionsRevision = ++m_connectionsRevision;
                                    Log.Hub.TraceWarning(Tracing.Log.MsgEvent(m_tcms, "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A"),
                                        "RpcHubClient.RpcClient_ClientDisconnectedAsync - UNEXPECTED: disconnected connection: {0} " +
                                        "\nis not the same as existing connection: {1}",
                                        rpcHubConnection, existingRpcHubConnection);
                                }
                            }
                            else
                            {
                                // A null snapshot skips the gateway cleanup below, and the
                                // revision reported is the one the connection was created with.
                                disconnectedConnections = null;
                                connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                                Log.Hub.TraceWarning(Tracing.Log.MsgEvent(m_tcms, "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A"),
                                           "RpcHubClient.RpcClient_ClientDisconnectedAsync - UNEXPECTED: Failed to lookup disconnected connection: {0}",
                                           rpcHubConnection);
                            }
                        }
                        else
                        {
                            // A replaced connection's revision comes from the connection itself,
                            // since the map already holds its successor and is left untouched.
                            disconnectedConnections = null; // indicates Gateway connection was replaced already - no longer need to update
                            connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                        }
                    }

                    // Runs only when this client is a gateway client, the lost connection is a
                    // gateway connection, and it was actually removed from the map above.
                    if (m_isGatewayClient && rpcHubConnection.IsGatewayClient && disconnectedConnections != null)
                    {
                        // The gateway field is cleared only if it still refers to this connection,
                        // and only then is the call-balancing connection dropped. A newer gateway
                        // connection and its call-balancing connection are kept.
                        if (ReferenceEquals(
                                Interlocked.CompareExchange(ref m_gatewayConnection, null, rpcHubConnection),
                                rpcHubConnection))
                            Interlocked.Exchange(ref m_callBalancingConnection, null);
                        // Picks, from the snapshot taken before removal, the connections whose
                        // gateway is the RPC connection that just closed.
                        var removedConnections = disconnectedConnections
                            .Where(c => ReferenceEquals(c.Connection.Gateway, eventArgs.Connection)).EnumerableToVector();
                        if (removedConnections.Length > 0)
                        {
                            var removed = new RpcInterGatewayVirtualConnectionInfo[removedConnections.Length];
                            for (int i = 0; i < removedConnections.Length; i++)
                            {
                                var connection = removedConnections[i];
                                removed[i] = new RpcInterGatewayVirtualConnectionInfo(connection.HostId,
                                    connection.ConnectionId, connection.RpcHubVersion.ToString(),
                                    connection.ConnectSequence, connection.ConnectTime);
                            }

                            var request = new RpcGatewayClientUpdateConnectionsRequest()
                            {
                                Removed = removed
                            };
                            // The full list of removed connections is logged only for 100 or
                            // fewer, so a large gateway loss doesn't produce a huge trace line.
                            if (removedConnections.Length <= 100)
                            {
                                Log.Hub.TraceVerbose(m_tcms,
                                    "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId='{0}'] " +
                                    "Updating self: [{1}] with Removed: {2} Connection(s): {3}, \nConnectionsRevision={4}",
                                    rpcHubConnection.ConnectionId, this, removedConnections.Length,
                                    "\n{\n   " + String.Join(",\n   ",
                                        removedConnections.Select(c => $"[{c}]")) + "\n}", connectionsRevision);
                            }
                            else
                            {
                                Log.Hub.TraceVerbose(m_tcms,
                                    "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId='{0}'] " +
                                    "Updating self: [{1}] with Removed: {2} Connection(s), ConnectionsRevision={3}",
                                    rpcHubConnection.ConnectionId, this, removedConnections.Length, connectionsRevision);
                            }

                            // Applies the removal locally through the same update request type a
                            // gateway sends, so those virtual connections are dropped from this
                            // client.
                            UpdateVirtualConnections(m_rpcClient, true, rpcHubConnection, request);
                        }
                    }

                    Log.Hub.TraceInformation(m_tcms,
                        "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId='{0}', HostId='{1}', Uri='{2}'], " +
                        "ConnectionsRevision={3}, Reason={4}, Description={5}{6}", rpcHubConnection.ConnectionId,
                        rpcHubConnection.HostId, rpcHubConnection.RequestUri, connectionsRevision,
                        eventArgs.Reason,
                        eventArgs.CloseStatusDescription,
                        eventArgs.ExceptionCaught != null
                            ? ", Exception=" + Environment.NewLine +
                              eventArgs.ExceptionCaught.GetBaseException().GetType().FullName +
                              Environment.NewLine + eventArgs.ExceptionCaught.GetBaseException().Message
                            : String.Empty);

                    RpcHubClientDisconnectedEventArgs disconnectedEventArgs =
                        new RpcHubClientDisconnectedEventArgs(rpcHubConnection, connectionsRevision,
                            eventArgs.CloseStatusDescription, eventArgs.ExceptionCaught);

                    // The delay is whatever remains of MinReconnectInterval since the connection
                    // was made. With a 30 second minimum, a connection that lived 5 seconds waits
                    // 25 seconds. One that lived 25 seconds gets 5 seconds, raised to 10 without
                    // an exception and kept at 5 with one. One that lived 40 seconds gets -10
                    // seconds, replaced by 10 seconds, or 1 second after an exception.
                    TimeSpan connectedFor = DateTime.UtcNow - rpcHubConnection.ConnectedAt;
                    disconnectedEventArgs.ScheduleReconnectIn = m_clientOptions.MinReconnectInterval - connectedFor;
                    if (disconnectedEventArgs.ScheduleReconnectIn < Constants.TimeSpanOneSecond)
                    {
                        disconnectedEventArgs.ScheduleReconnectIn = eventArgs.ExceptionCaught == null
                            ? Constants.TimeSpanTenSeconds
                            : Constants.TimeSpanOneSecond;
                    }
                    else if (eventArgs.ExceptionCaught == null &&
                             disconnectedEventArgs.ScheduleReconnectIn < Constants.TimeSpanTenSeconds)
                        disconnectedEventArgs.ScheduleReconnectIn = Constants.TimeSpanTenSeconds;

                    try
                    {
                        // Handlers may change ScheduleReconnectIn. A failing handler is logged and
                        // doesn't stop the reconnect from being scheduled.
                        await OnClientDisconnectedAsync(disconnectedEventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!IsDisposed)
                            Log.Hub.TraceError(m_tcms, "RpcClient_ClientDisconnectedAsync - OnClientDisconnectedAsync failed: {0}", e);
                    }

                    // Whatever a handler set, the delay is raised to at least one second.
                    if (disconnectedEventArgs.ScheduleReconnectIn < Constants.TimeSpanOneSecond)
                        disconnectedEventArgs.ScheduleReconnectIn = Constants.TimeSpanOneSecond;

                    lock (ThisLock)
                    {
                        // Nothing is scheduled when the sequenced timer is null. Otherwise it is
                        // scheduled on a separate task, so the lock isn't held while it runs.
                        if (m_sequencedTimer != null)
                        {
                            Log.Hub.TraceInformation(m_tcms,
                                "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId='{0}'] Scheduling timer run in {1} seconds...",
                                rpcHubConnection.ConnectionId,
                                disconnectedEventArgs.ScheduleReconnectIn.TotalSeconds);
                            Task.Run(() => m_sequencedTimer.ScheduleInAsync(disconnectedEventArgs.ScheduleReconnectIn, true, true));
                        }

                        return;
                    }
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                        Log.Hub.TraceError(m_tcms, "RpcHubClient.RpcClient_ClientDisconnectedAsync - Error: {0}", e);
                }
            }
            finally
            {
                Log.Hub.TraceExit(m_tcms, "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId='{0}']",
                    eventArgs.Connection.ConnectionId);
            }
        }

        /// <summary>
        /// Under ThisLock, raises the connect sequence by one and returns the new value. It wraps
        /// to 1 after int.MaxValue.
        /// </summary>
        private int IncrementConnectSequence()
        {
            lock (ThisLock)
            {
                if (m_connectSequence == int.MaxValue)
                {
                    // counter overflow - wrap to 1, zero / negative numbers are reserved
                    m_connectSequence = 1;
                }
                else
                {
                    m_connectSequence += 1;
                }

                return m_connectSequence;
            }
        }

        /// <summary>
        /// Under ThisLock, changes the counter only when it is exactly 0, setting it to -1. Any
        /// other value, including positive sequence numbers already handed out, is left as it is.
        /// </summary>
        private void DecrementConnectSequence()
        {
            lock (ThisLock)
            {
                if (m_connectSequence == 0)
                    m_connectSequence = -1;
            }
        }
    }
}
