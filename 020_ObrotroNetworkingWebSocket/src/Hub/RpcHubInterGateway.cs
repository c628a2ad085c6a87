/*
 * Runs the gateway-to-gateway mesh for an owning hub server: each gateway both listens for peer
 * gateways and dials them, and the ordinal order of host ids decides which side dials.
 * StartInterGatewayAsync binds this instance to its owner, registers the inter-gateway proxy and
 * service, and starts the server before the client. It then wakes peers that sort after this host
 * by connecting to them; they reject the connection with 409 and dial back. Peer links carry
 * per-group client counts through check-connection exchanges, and these counts feed load
 * summaries, least-loaded lookups and a timestamp-based claim that lets one gateway rebalance at a
 * time. Connect and disconnect hooks relay peer changes to the owner's gateway clients and to an
 * optional mesh monitor, and forwarding or dispatch failures pass between peers as one-way calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using static Obrotro.Networking.WebSocket.Hub.RpcHubConstants;

#nullable enable
namespace Obrotro.Networking.WebSocket.Hub
{
    /// <summary>
    /// Represents a client that manage the InterGateway inside a hub.
    /// </summary>
    [SuppressMessage("ReSharper", "MemberCanBeProtected.Global")]
    public class RpcHubInterGateway : RpcHubServer
    {
        #region Constants

        /// <summary>
        /// AcceptConnection description rejection reason returned whenever incoming hostId greater than the local hostId.
        /// </summary>
        private const string RpcGatewayServerAcceptConnectionRejectedDescription = "Gateway peer resolved as client instead.";

        #endregion

        #region Data members

        /// <summary>
        /// The server rpc hub used to connect with InterGateway.
        /// </summary>
        private RpcHubServer m_ownerRpcHubServer = null!;

        /// <summary>
        /// The BrokerAgent's options for the client.
        /// </summary>
        private RpcHubInterGatewayOptions m_interGatewayOptions = null!;

        /// <summary>
        /// Number of connected clients by group name.
        /// </summary>
        internal readonly ConcurrentDictionary<string, int> m_connectedClientsByGroup = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Are virtual inter-gateway connections enabled?
        /// </summary>
        internal bool m_virtualsEnabled;

        /// <summary>
        /// The <see cref="DateTime"/> of the last rebalance performed by a gateway.
        /// This is used to coordinate gateway rebalancing, allowing only one rebalance at a time to occur.
        /// </summary>
        private DateTime m_lastRebalance;

        /// <summary>
        /// The <see cref="HostId"/> that performed the last rebalance.
        /// This is also used to coordinate gateway rebalancing, allowing only one rebalance at a time to occur.
        /// </summary>
        private string m_lastRebalanceHostId = null!;

        /// <summary>
        /// The last load string that was traced.
        /// </summary>
        private string m_loadSummaryString = null!;

        /// <summary>
        /// The MeshMonitor used to gracefully stops gateway mesh.
        /// </summary>
        private MeshMonitor? m_meshMonitor;

        #endregion

        #region Public properties

        /// <summary>
        /// The RpcHubInterGatewayOptions of the hub.
        /// </summary>
        public RpcHubInterGatewayOptions Options
        {
            get => m_interGatewayOptions;
            // Setting the options stores the same instance in the client, server and inter-gateway
            // option fields, so the base client and server read the values coerced in
            // StartInterGatewayAsync.
            protected set => m_clientOptions = m_serverOptions = m_interGatewayOptions = value;
        }

        /// <summary>
        /// Underlying RpcHubServer.
        /// </summary>
        public RpcHubServer HubServer => m_ownerRpcHubServer;

        /// <summary>
        /// Get load summary.
        /// </summary>
        /// <param name="sb">StringBuilder to append string into.</param>
        /// <param name="totalPeers">Returns total number peers.</param>
        /// <param name="totalClients">Returns total number of clients.</param>
        /// <param name="countsByGroup">Returns count for each group.</param>
        public KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>[] GetLoadSummary(StringBuilder sb, out int totalPeers, out int totalClients, out IDictionary<string, int> countsByGroup)
        {
            // Builds one entry for each peer that has reported counts, plus one for this host, and
            // sums the counts per group and in total. Example: peer B reports {g:3} and this host
            // holds {g:2, h:1}; the result has two entries, totalClients is 6 and countsByGroup is
            // {g:5, h:1}.
            var summary = new List<KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>>();
            // Ordinal ordering keeps the group keys of countsByGroup in a fixed order for tracing.
            var sumCountsByGroup = new SortedDictionary<string, int>(StringComparer.Ordinal);
            var sumTotals = 0;

            // The connection array is read once, so the entries, the sums and the peer count all
            // come from the same snapshot.
            var peerConnections = m_connections;
            foreach (var peerConnection in peerConnections)
            {
                var clientsCount = peerConnection.GatewayClientsByGroup;
                // A peer with no reported counts is left out of the entries and the sums, yet it
                // still adds to totalPeers below.
                if (clientsCount != null)
                {
                    summary.Add(new KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>(peerConnection.HostId, clientsCount));
                    foreach (var kvp in clientsCount)
                    {
                        sumTotals += kvp.Value;
                        if (sumCountsByGroup.TryGetValue(kvp.Key, out var groupUsage))
                        {
                            sumCountsByGroup[kvp.Key] = groupUsage + kvp.Value;
                        }
                        else
                        {
                            sumCountsByGroup[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }

            // This host's entry is keyed by the owner server's host id and holds the live
            // dictionary itself, so later changes to it show through the returned array.
            summary.Add(new KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>(m_ownerRpcHubServer.HostId, m_connectedClientsByGroup));

            foreach (var peerCount in m_connectedClientsByGroup)
            {
                sumTotals += peerCount.Value;
                if (sumCountsByGroup.TryGetValue(peerCount.Key, out var count))
                {
                    sumCountsByGroup[peerCount.Key] = count + peerCount.Value;
                }
                else
                {
                    sumCountsByGroup[peerCount.Key] = peerCount.Value;
                }
            }

            // The plus one counts this host, so a gateway with no peers reports 1.
            totalPeers = peerConnections.Length + 1;
            totalClients = sumTotals;
            countsByGroup = sumCountsByGroup;

            // The returned array is ordered by host id, while the text below is written from the
            // list in its gathering order: peers first, this host last.
            var result = summary.OrderBy(i => i.Key).EnumerableToVector();
            foreach (var kvp in summary)
            {
                sb.Append("   Server: '").Append(kvp.Key).AppendLine("' ");
                foreach (var groupAndLoad in kvp.Value)
                {
                    // Counts use the invariant culture so the trace text does not vary with
                    // locale.
                    sb.Append("      Group: '").Append(groupAndLoad.Key).Append("' , Load: ").AppendLine(groupAndLoad.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            return result;
        }

        /// <summary>
        /// Get load summary or null if unavailable/
        /// </summary>
        public string? LoadSummaryString => m_loadSummaryString;

        /// <summary>
        /// Mesh changed event.
        /// </summary>
        public event AsyncEventHandler<RpcHubInterGatewayMeshChangedEventArgs>? MeshChangedAsync;

        #endregion

        #region Public methods
        /// <summary>
        /// Gets the current <see cref="RpcHubInterGateway"/> instance.
        /// </summary>
        /// <param name="instanceName">The name of the instance.</param>
        /// <returns>Singleton instance of this class.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RpcHubInterGateway GetInterGatewayInstance(string instanceName = "")
        {
            // Hands GetInstance a factory that builds this type with the same name, so the
            // instance kept for that name is an inter-gateway one and not a plain hub server.
            return GetInstance(instanceName, () => new RpcHubInterGateway(instanceName));
        }
        #endregion

        #region Constructors



        /// <summary>
        /// Protected, so instances come from GetInterGatewayInstance or from a subclass.
        /// </summary>
        protected RpcHubInterGateway(string instanceName) : base(instanceName)
        { }

        #endregion

        #region RpcInterGatewayTarget class

        /// <summary>
        /// Represents rpc server connections over a web socket for the hub.
        /// </summary>
        private sealed class RpcInterGatewayTarget : IRpcInterGateway
        {
            #region Data members

            /// <summary>
            /// The server rpc hub used to connect with InterGateway.
            /// </summary>
            private readonly RpcHubServer m_rpcHubServer;

            /// <summary>
            /// The associated connection.
            /// </summary>
            private RpcHubConnection m_rpcHubConnection = null!;

            #endregion

            #region Constructors
            /// <summary>
            /// The factory registered in StartInterGatewayAsync makes one target per service
            /// instance. The target holds the owner hub server, not this gateway, so incoming peer
            /// calls act on the owner's state.
            /// </summary>
            public RpcInterGatewayTarget(RpcHubServer rpcHubServer)
            {
                m_rpcHubServer = rpcHubServer;
            }

            #endregion

            #region IRpcClientService

            /// <summary>
            /// Both Connected handlers take the hub connection from the connection's Tag. Connected
            /// must run before any one-way call below, since each of those calls passes this field
            /// to the owner to name the sending peer.
            /// </summary>
            [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
            void IRpcClientService.Connected(RpcService rpcService, RpcClientConnectedEventArgs eventArgs)
            {
                if (rpcService == null)
                {
                    throw new ArgumentNullException(nameof(rpcService));
                }

                if (eventArgs == null)
                {
                    throw new ArgumentNullException(nameof(eventArgs));
                }

                // The cast requires the Tag to hold an RpcHubConnection; any other object throws
                // InvalidCastException.
                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }
            #endregion IRpcClientService

            #region IRpcServerService

            /// <summary>
            /// Same as the client-side handler, but for links this gateway accepted as a server.
            /// </summary>
            [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
            void IRpcServerService.Connected(RpcService rpcService, RpcServerConnectedEventArgs eventArgs)
            {
                if (rpcService == null)
                {
                    throw new ArgumentNullException(nameof(rpcService));
                }

                if (eventArgs == null)
                {
                    throw new ArgumentNullException(nameof(eventArgs));
                }

                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            #endregion IRpcServerService

            #region IRpcInterGateway

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcInterGateway.UpdateConnectionsOneWay(RpcInterGatewayUpdateConnectionsRequest request)
            {
                // Hands the peer's changed connections, together with the link they came from, to
                // the owner server's virtual-connection bookkeeping.
                m_rpcHubServer.UpdateVirtualConnections(m_rpcHubServer.m_rpcServer, false, m_rpcHubConnection, request);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcInterGateway.DispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
            {
                // Receiving end of PropagateGatewayDestinationNotFound: the peer could not find
                // the destination, and the owner is told which connection id failed.
                m_rpcHubServer.OnServerDispatchFailed(m_rpcHubConnection, request.ConnectionId);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcInterGateway.ClientDispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
            {
                // Receiving end of PropagateClientDispatchFailed; the id names the server
                // connection on the sending peer.
                m_rpcHubServer.HandleClientDispatchFailed(m_rpcHubConnection, request.ConnectionId);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcInterGateway.BeforeRebalanceOneWay(RpcGatewayBeforeRebalanceRequest request)
            {
                // Receiving end of AdvertiseRebalanceIntent, routed through the owner's
                // inter-gateway reference so the peer's claim is recorded there.
                m_rpcHubServer.m_interGateway.BeforeRebalanceOneWay(m_rpcHubConnection, request);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcInterGateway.ForwardFailedOneWay(RpcGatewayForwardFailedRequest request)
            {
                // Receiving end of HandleForwardTargetNotFound.
                m_rpcHubServer.GatewayForwardFailed(m_rpcHubServer.m_rpcServer, m_rpcHubConnection, request);
            }


            #endregion
        }

        #endregion

        #region InterGatewayRpcClient class
        /// <summary>
        /// Represents the internal Rpc http client for the hub.
        /// </summary>
        private sealed class InterGatewayRpcClient : RpcHubClient.InternalRpcClient
        {
            /// <summary>
            /// Owning gateway, used to reach its owner server and to report missing destinations
            /// back to peers.
            /// </summary>
            private readonly RpcHubInterGateway m_rpcHubInterGateway;
            /// <summary>
            /// Reference to the owner server's connection dictionary, searched when a peer asks
            /// this host to forward to one of its local connections.
            /// </summary>
            private ConcurrentDictionary<string, RpcConnection> m_rpcServerConnections = null!;


            public InterGatewayRpcClient(RpcHubClient rpcHubInterGateway, RpcOptions rpcOptions) : base(rpcHubInterGateway, rpcOptions)
            {
                m_rpcHubInterGateway = (RpcHubInterGateway)rpcHubInterGateway;
                // The owner's server, not this gateway's own server, holds the connections that
                // forwarded traffic can reach.
                var rpcServer = m_rpcHubInterGateway.m_ownerRpcHubServer.m_rpcServer;
                // When the owner server stops, the field is read again, so lookups use whatever
                // dictionary that server holds afterwards.
                rpcServer.StoppedAsync += _ =>
                {
                    Interlocked.Exchange(ref m_rpcServerConnections, rpcServer.m_connections);
                    return Task.CompletedTask;
                };
                // Sets the reference only while it is still unset, so a value already written by
                // the StoppedAsync handler is not overwritten.
                Interlocked.CompareExchange(ref m_rpcServerConnections, rpcServer.m_connections, null!);
            }

            internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
            {
                // Peer links use the gateway transport, which carries the send-multiple-acks
                // option and the shared send-queue pool.
                return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
            }

            internal override RpcConnection? LookupConnectionForForwarding(string connectionId)
            {
                // An unknown id returns null.
                m_rpcServerConnections.TryGetValue(connectionId, out var forwardingConnection);
                return forwardingConnection;
            }

            internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
            {
                // The Tag is cast to the hub connection so the failure goes back over the same
                // peer link it came from.
                m_rpcHubInterGateway.PropagateGatewayDestinationNotFound((RpcHubConnection)rpcConnection.Tag, destinationId);
            }
        }
        #endregion

        #region InterGatewayRpcServer class
        /// <summary>
        /// Represents the internal Rpc http server for the hub.
        /// </summary>
        internal class InterGatewayRpcServer : RpcHubServer.InternalRpcServer
        {
            /// <summary>
            /// Server-side twin of InterGatewayRpcClient, with the same forwarding lookup,
            /// transport and not-found reporting, for peer links this gateway accepted.
            /// </summary>
            private readonly RpcHubInterGateway m_rpcHubInterGateway;
            private ConcurrentDictionary<string, RpcConnection> m_rpcServerConnections = null!;

            public InterGatewayRpcServer(RpcHubServer rpcHubInterGateway, RpcOptions rpcOptions) : base(rpcHubInterGateway, rpcOptions)
            {
                m_rpcHubInterGateway = (RpcHubInterGateway)rpcHubInterGateway;
                var rpcServer = m_rpcHubInterGateway.m_ownerRpcHubServer.m_rpcServer;
                rpcServer.StoppedAsync += _ =>
                {
                    Interlocked.Exchange(ref m_rpcServerConnections, rpcServer.m_connections);
                    return Task.CompletedTask;
                };
                // Same set-if-unset rule as in the client twin.
                Interlocked.CompareExchange(ref m_rpcServerConnections, rpcServer.m_connections, null!);
            }
            internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
            {
                return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
            }

            internal override RpcConnection? LookupConnectionForForwarding(string connectionId)
            {
                m_rpcServerConnections.TryGetValue(connectionId, out var forwardingConnection);
                return forwardingConnection;
            }

            internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
            {
                m_rpcHubInterGateway.PropagateGatewayDestinationNotFound((RpcHubConnection)rpcConnection.Tag, destinationId);
            }
        }
        #endregion

        #region Internal class methods

        #region StartInterGatewayAsync
        /// <summary>
        /// Start InterGateway.
        /// </summary>
        protected internal virtual async Task StartInterGatewayAsync(RpcHubServer rpcHubServer, string hostId, RpcHubGetUrisToConnectTo getInterGatewayUris, RpcHubInterGatewayOptions interGatewayOptions)
        {
            // The hub server, the URI source and the host id are required; null options fall back
            // to the defaults below.
            if (rpcHubServer == null)
            {
                throw new ArgumentNullException(nameof(rpcHubServer));
            }
            if (getInterGatewayUris == null)
            {
                throw new ArgumentNullException(nameof(getInterGatewayUris));
            }
            if (hostId == null)
            {
                throw new ArgumentNullException(nameof(hostId));
            }

            using (Tracing.Log.Hub.TraceEntryExit())
            {
                if (interGatewayOptions == null)
                {
                    interGatewayOptions = RpcHubInterGatewayOptions.DefaultRpcHubInterGatewayOptions();
                }
                // Assigned before the coercions below, so they change the same object that the
                // client and server read, including an options object the caller passed in.
                Options = interGatewayOptions;

                // Zero is the only value accepted; any other value is reset and a warning is
                // traced.
                if (interGatewayOptions.MaxBaseUrisToConnectTo != 0)
                {
                    interGatewayOptions.MaxBaseUrisToConnectTo = 0;
                    Tracing.Log.Hub.TraceWarning("RpcHubInterGateway.StartInterGatewayAsync - Coerced MaxBaseUrisToConnectTo = 0 because it's the only value supported by RpcHubInterGateway.");
                }

                // Peer traffic needs byte payloads, so a disabled flag is switched on.
                if (!interGatewayOptions.BytesEnabled)
                {
                    interGatewayOptions.BytesEnabled = true;
                    Tracing.Log.Hub.TraceWarning("RpcHubClient.StartInterGatewayAsync - Coerced BytesEnabled = True because it's needed for InterGateway functionality.");
                }

                // Read once here; SendUpdatesForNewGatewayClient checks it before sending
                // anything.
                m_virtualsEnabled = interGatewayOptions.VirtualsEnabled;

                // The lock allows binding to one owner only. Calling again with the same server is
                // allowed; a different server throws.
                lock (ThisLock)
                {
                    if (m_ownerRpcHubServer != null && !ReferenceEquals(m_ownerRpcHubServer, rpcHubServer))
                    {
                        throw new InvalidOperationException("Already associated to a hub server.");
                    }

                    m_ownerRpcHubServer = rpcHubServer;
                }

                try
                {
                    // Each rebalance group is seeded with a zero count, so it appears in
                    // check-connection reports and load summaries before any client joins. TryAdd
                    // leaves existing counts as they are.
                    if (rpcHubServer.Options.RebalanceGroups != null)
                    {
                        foreach (var rebalanceGroup in rpcHubServer.Options.RebalanceGroups)
                        {
                            m_connectedClientsByGroup.TryAdd(rebalanceGroup.Key, 0);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error after disposal ends start-up quietly; any other error is traced and
                    // start-up continues.
                    if (IsDisposed)
                    {
                        return;
                    }

                    Tracing.Log.Hub.TraceError("RpcHubInterGateway.StartInterGatewayAsync - Error initializing ConnectedClientsByGroup: {0}", e);
                }

                // The proxy lets this gateway call peers and the service answers their calls, both
                // under the inter-gateway service id; the service factory binds each target to the
                // owner server.
                AddProxies(new RpcProxy<IRpcInterGateway> {m_serviceId = RpcInterGatewayServiceId});
                AddServices(new RpcService<IRpcInterGateway, RpcInterGatewayTarget>(_ => new RpcInterGatewayTarget(m_ownerRpcHubServer)) {m_serviceId = RpcInterGatewayServiceId});

                RpcHubUriInfo[] uriInfos;
                try
                {
                    // A failed lookup is traced and treated as an empty list, which sends start-up
                    // down the retry path further below.
                    var interGatewayUris = await getInterGatewayUris(null).ConfigureAwait(false);
                    uriInfos = interGatewayUris.ToVector();
                }
                catch (Exception e)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    Tracing.Log.Hub.TraceError("RpcHubInterGateway.StartInterGatewayAsync - GetInterGatewayUris failed. Error: {0}", e);
                    uriInfos = Array.Empty<RpcHubUriInfo>();
                }

                // Every entry needs a host id because the dial and wake-up rules compare host ids.
                // This check runs after the owner is bound and the services are added, so a throw
                // here leaves those in place.
                if (uriInfos.Any(uriInfo => uriInfo.HostId == null))
                {
                    throw new InvalidOperationException("The getInterGatewayUris delegate returned invalid data.HostId are all required to be non-null.");
                }

                if (interGatewayOptions.ListenerThreads == 0)
                {
                    // Example: 16 processors give Max(2, 4) = 4 listener threads; 4 processors
                    // give Max(2, 1) = 2.
                    interGatewayOptions.ListenerThreads = Math.Max(2, Environment.ProcessorCount / 4);
                }

                // Listening starts before this host dials or wakes any peer, so a woken peer that
                // dials back meets a running server.
                await StartServerAsync(hostId, interGatewayOptions).ConfigureAwait(false);

                // The URI source is wrapped and called again on each client run, keeping only
                // peers whose host id sorts ordinally before this one; these are the peers this
                // host dials. Example: host 'm' dials 'a' and 'c' but not 'x'.
                RpcHubGetUrisToConnectTo getUrisToConnectTo = async _ =>
                {
                    var uris = await getInterGatewayUris(null).ConfigureAwait(false);
                    return uris.Where(uriInfo => string.CompareOrdinal(uriInfo.HostId, hostId) < 0);
                };
                await StartClientAsync(hostId, getUrisToConnectTo, interGatewayOptions, interGatewayOptions.WaitForFirstClientRun).ConfigureAwait(false);

                if (uriInfos.Length > 0)
                {
                    var wakeUpList = new ConcurrentDictionary<string, RpcHubUriInfo>(StringComparer.OrdinalIgnoreCase);
                    // Peers that sort after this host dial us, so they are only woken.
                    // Case-insensitive keys merge host ids that differ only in case.
                    foreach (var serverUri in uriInfos.Where(uriInfo => string.CompareOrdinal(uriInfo.HostId, hostId) > 0))
                    {
                        wakeUpList.TryAdd(serverUri.HostId, serverUri);
                    }

                    // True means some peers have not yet confirmed, so a long-running task keeps
                    // retrying them with the same list and a count that starts at 1.
                    if (await WakeUpPeersAsync(wakeUpList).ConfigureAwait(false))
                    {
                        Task.Factory.StartNew(() => RetryWakeUpPeersAsync(getInterGatewayUris, wakeUpList, 1), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    }
                }
                else
                {
                    // With no peers known at start-up, the retry task starts its count at 0 and
                    // fetches the list itself.
                    Task.Factory.StartNew(() => RetryWakeUpPeersAsync(getInterGatewayUris, null, 0), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }

                // Start MeshMonitor timer
                if (Options.MeshMonitorEnabled)
                {
                    // The monitor starts after its initial delay and is stored through the
                    // callback; until then the connect and disconnect hooks find the field null
                    // and skip it.
                    MeshMonitor.DelayedStart(this, Options.MeshMonitorInitialDelay, Options.MeshMonitorNodeAddedDelay, Options.MeshMonitorNodeRemovedDelay, Options.MeshMonitorMaxPostponement, meshMonitor => Interlocked.Exchange(ref m_meshMonitor, meshMonitor));
                }
            }
        }
        #endregion

        #region RetryWakeUpPeersAsync
        /// <summary>
        /// is used when inter gateway first time to retry to all peers
        /// </summary>
        /// <returns></returns>
        private async Task RetryWakeUpPeersAsync(RpcHubGetUrisToConnectTo getInterGatewayUris, ConcurrentDictionary<string, RpcHubUriInfo>? wakeUpList, int retryCount)
        {
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                // Each pass first waits the next Fibonacci back-off step, so the attempts spread
                // out over time.
                var backOff = new FibonacciTimeSpan();
                while (true)
                {
                    await StaticThreadPoolDeferredScheduler.Instance.Delay(backOff.GetNext()).ConfigureAwait(false);
                    try
                    {
                        // Without a list, the URIs are fetched and filtered to peers that sort
                        // after this host. The list stays null when no peer qualifies, and the
                        // pass then only counts toward the limit.
                        if (wakeUpList == null)
                        {
                            var inputList = await getInterGatewayUris(null).ConfigureAwait(false);
                            foreach (var serverUri in inputList.Where(uriInfo => string.CompareOrdinal(uriInfo.HostId, m_hostId) > 0))
                            {
                                (wakeUpList ??= new ConcurrentDictionary<string, RpcHubUriInfo>(StringComparer.OrdinalIgnoreCase)).TryAdd(serverUri.HostId, serverUri);
                            }
                        }
                        else
                        {
                            // With a list, entries matching a current connection key are dropped,
                            // since those peers are already linked.
                            foreach (var connection in Connections)
                            {
                                wakeUpList.TryRemove(connection.Key, out _);
                            }
                        }


                        if (wakeUpList != null)
                        {
                            // Stops once every listed peer is linked or has answered the wake-up.
                            if (wakeUpList.IsEmpty)
                            {
                                break;
                            }

                            if (!await WakeUpPeersAsync(wakeUpList).ConfigureAwait(false))
                            {
                                break;
                            }
                        }

                        // A successful pass ends the loop when the count reaches 10 before
                        // incrementing: from a start of 1 that allows ten passes, from 0 eleven.
                        if (retryCount++ == 10) //repeat for long time just to make sure if they had temporary network glitch
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // After disposal the task ends without tracing.
                        if (IsDisposed)
                        {
                            return;
                        }

                        // Failures share the same counter but stop only at 35. Once failures push
                        // the count past 10, the success check can no longer match, so only an
                        // emptied list, a fully answered wake-up or the 35th count ends the loop.
                        // The last failure is traced as an error and earlier ones as warnings.
                        if (retryCount++ == 35)
                        {
                            Tracing.Log.Hub.TraceError("RpcHubInterGateway.RetryWakeUpPeersAsync - Last attempt {0} failed. Error: {1}", retryCount, e);
                            break;
                        }

                        Tracing.Log.Hub.TraceWarning("RpcHubInterGateway.RetryWakeUpPeersAsync - Attempt {0} failed. Ignoring error: {1}", retryCount, e);
                    }
                }
            }
        }
        #endregion

        #region WakeUpPeersAsync

        /// <summary>
        /// is used when inter gateway first time start to call the lower ones to wake them up.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> WakeUpPeersAsync(ConcurrentDictionary<string, RpcHubUriInfo> wakeUpList)
        {
            // Tries every listed peer at once. Each peer that answers with the expected rejection
            // removes itself from the shared dictionary, and the result is true while any peer
            // remains.
            await Task.WhenAll(wakeUpList.Select(WakeUp)).ConfigureAwait(false);
            return !wakeUpList.IsEmpty;

            async Task WakeUp(KeyValuePair<string, RpcHubUriInfo> item)
            {
                var uriInfo = item.Value;
                var succeeded = false;

                Tracing.Log.Hub.TraceEntry("RpcHubInterGateway.WakeUpPeersAsync - Attempt to wakeup: '{0}'", uriInfo.HostId);
                try
                {
                    RpcConnection? serverConnection = null;
                    try
                    {
                        // Checked under the lock. A peer that is already linked is not dialed, but
                        // it stays in the list until a retry pass removes it.
                        var isAlreadyConnected = false;
                        lock (ThisLock)
                        {
                            isAlreadyConnected = Connections.ContainsKey(uriInfo.HostId);
                        }

                        if (isAlreadyConnected == false)
                        {
                            // The header carries this host's id so the peer's accept hook can
                            // compare it with its own; the connect call is told not to trace
                            // exceptions.
                            var options = new ConnectOptions { Proxy = DefaultWebProxy, TraceExceptions = false }.SetRequestHeader(key: "X-RpcHub-HostId", value: m_hostId);

                            // Each attempt is limited to ten seconds.
                            serverConnection = await m_rpcServer.ConnectAsync(uri: uriInfo.Uri, options: options, timeout: Constants.TimeSpanTenSeconds).ConfigureAwait(false);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only a rejection of exactly this nested shape, carrying this class's
                        // rejection description and a "(409)" in the inner message, counts as a
                        // successful wake-up. Any other failure, including a timeout, leaves the
                        // peer listed for another try.
                        if (e is ConnectionRejectedException {HResult: -2146233088, Message: RpcGatewayServerAcceptConnectionRejectedDescription, InnerException: System.Net.WebSockets.WebSocketException {HResult: -2147467259, WebSocketErrorCode: System.Net.WebSockets.WebSocketError.Success, InnerException: System.Net.WebException {HResult: -2146233079, Message: var requestStatusAndDescription}}}
                            && requestStatusAndDescription.Contains("(409)"))
                        {
                            succeeded = true;
                            wakeUpList.TryRemove(uriInfo.HostId, out _);
                        }
                    }
                    finally
                    {
                        // A connection the peer accepted is closed at once; since no rejection
                        // came, the peer stays in the list.
                        if (serverConnection != null)
                        {
                            await serverConnection.DisconnectAsync().ConfigureAwait(false);
                        }
                    }
                }
                finally
                {
                    // The exit trace runs whether the attempt succeeded or failed.
                    Tracing.Log.Hub.TraceExit("RpcHubInterGateway.WakeUpPeersAsync - Attempt to wakeup: '{0}'. Succeeded={1}", uriInfo.HostId, succeeded);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sends AddedChange message as the result of new gateway connection
        /// </summary>
        internal void SendUpdatesForNewGatewayClient(RpcHubConnection newGatewayClientConnection, long serverConnectionsRevision)
        {
            // Does nothing unless virtual connections are enabled.
            if (!m_virtualsEnabled)
            {
                return;
            }

            // The revision is read under the lock. With no peers there is nothing to send in
            // either direction, so the method returns.
            var peerConnections = m_connections;
            long gatewayClientConnectionsRevision;
            lock (ThisLock)
            {
                if (peerConnections.Length == 0)
                {
                    return;
                }

                gatewayClientConnectionsRevision = m_connectionsRevision;
            }

            // The new gateway client receives every current peer as an added entry, each with host
            // id, connection id, version text, connect sequence and connect time.
            var topology = new RpcInterGatewayVirtualConnectionInfo[peerConnections.Length];
            for (var i = 0; i < peerConnections.Length; i++)
            {
                var peerConnection = peerConnections[i];
                topology[i] = new RpcInterGatewayVirtualConnectionInfo(peerConnection.HostId, peerConnection.ConnectionId, peerConnection.RpcHubVersion.ToString(), (long)peerConnection.ConnectSequence, peerConnection.ConnectTime);
            }

            var gatewayClientUpdateConnectionsRequest = new RpcGatewayClientUpdateConnectionsRequest {Revision = gatewayClientConnectionsRevision, Added = topology};
            // Trace detail scales with peer count: up to 10 peers are listed on the event channel,
            // up to 100 are listed on the regular channel, and beyond that only the count is
            // traced.
            if (peerConnections.Length <= 10)
            {
                Tracing.Log.Hub["*Event"].TraceVerbose("RpcHubServer.SendUpdatesForNewGatewayClient - Updating gateway client: [{0}] with Added: {1} Connection(s): {2},\nConnectionsRevision={3}", newGatewayClientConnection, peerConnections.Length, "\n{\n   " + string.Join(",\n   ", peerConnections.Select(c => "[" + c + "]")) + "\n}", gatewayClientConnectionsRevision);
            }
            else if (peerConnections.Length <= 100)
            {
                Tracing.Log.Hub.TraceVerbose("RpcHubServer.SendUpdatesForNewGatewayClient - Updating gateway client: [{0}] with Added: {1} Connection(s): {2},\nConnectionsRevision={3}", newGatewayClientConnection, peerConnections.Length, "\n{\n   " + string.Join(",\n   ", peerConnections.Select(c => "[" + c + "]")) + "\n}", gatewayClientConnectionsRevision);
            }
            else
            {
                Tracing.Log.Hub.TraceVerbose("RpcHubServer.SendUpdatesForNewGatewayClient - Updating gateway client: [{0}] with Added: {1} Connection(s), ConnectionsRevision={2}", newGatewayClientConnection, peerConnections.Length, gatewayClientConnectionsRevision);
            }

            // The new client gets the full peer topology first; the peers then learn of the new
            // client below.
            newGatewayClientConnection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).UpdateConnectionsOneWay(gatewayClientUpdateConnectionsRequest);

            var newConnectionTopology = new RpcInterGatewayVirtualConnectionInfo(newGatewayClientConnection.HostId, newGatewayClientConnection.ConnectionId, newGatewayClientConnection.RpcHubVersion.ToString(), (long)newGatewayClientConnection.ConnectSequence, newGatewayClientConnection.ConnectTime);

            if (newGatewayClientConnection.HasProperties)
            {
                if (m_interGatewayOptions.ConnectionPropertiesPropagationFilter != null)
                {
                    try
                    {
                        // Properties whose key starts with '*' are never propagated, and the rest
                        // must pass the configured filter; an empty result is sent as null. If the
                        // filter throws, or an empty key makes Key[0] throw, the error is traced
                        // and the entry goes out without properties set here.
                        newConnectionTopology.ConnectionProperties = newGatewayClientConnection.Properties.Where(i => i.Key[0] != '*' && m_interGatewayOptions.ConnectionPropertiesPropagationFilter(i)).EnumerableToVector();
                        if (!newConnectionTopology.ConnectionProperties.Any())
                        {
                            newConnectionTopology.ConnectionProperties = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubServer.SendUpdatesForNewGatewayClient - ConnectionPropertiesPropagationFilter failed. Error: {0}", e);
                    }
                }
            }

            // Peers receive the owner's server revision passed in by the caller, not the
            // gateway-client revision sent above.
            var request = new RpcInterGatewayUpdateConnectionsRequest {Revision = serverConnectionsRevision, Added = new[] {newConnectionTopology}};

            // Each peer link gets the one-way update through ForEachConnectionOneWay.
            ForEachConnectionOneWay(peerConnection =>
            {
                Tracing.Log.Hub["*Event"].TraceVerbose("RpcHubServer.SendUpdatesForNewGatewayClient - Updating peer: [{0}] with Added: [{1}], ConnectionsRevision={2}", peerConnection, newGatewayClientConnection, serverConnectionsRevision);
                peerConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).UpdateConnectionsOneWay(request);
            });
        }
        
        #region OnSequenceTimerAsync

        /// <summary>
        /// Mesh maintenance management.
        /// </summary>
        /// <returns>A task.</returns>
        protected override async Task OnSequencedTimerAsync(SequencedTimerEventArgs e)
        {
            // Runs the base timer work first, then either rebalances or traces the load summary;
            // an error is traced unless the gateway is disposed.
            try
            {
                await base.OnSequencedTimerAsync(e).ConfigureAwait(false);

                var elapsed = e.ElapsedSinceSequenceStart;
                Tracing.Log.Hub.TraceInformation("RpcHubInterGateway.OnSequencedTimerAsync - ElapsedSinceSequenceStart={0}", elapsed.TotalSeconds);

                if (m_ownerRpcHubServer.Options.RebalanceGroups != null)
                {
                    // A rebalance is tried only once the sequence has run for at least
                    // RebalanceInterval, and the && keeps RebalanceGatewayClients from running on
                    // earlier ticks. A false result falls through to the summary, just as an early
                    // tick does.
                    var rebalancedThisTime = elapsed >= m_ownerRpcHubServer.Options.RebalanceInterval && m_ownerRpcHubServer.RebalanceGatewayClients();

                    if (!rebalancedThisTime)
                    {
                        var sb = Obrotro.Diagnostics.Tracing.ThreadStaticStringBuilder.Acquire();
                        // The thread-static builder is acquired before the summary is built and
                        // released afterwards to get its text.
                        var loadSummary = GetLoadSummary(sb, out var totalPeers, out var totalClients, out var sumCountsByGroup);
                        var loadString = Obrotro.Diagnostics.Tracing.ThreadStaticStringBuilder.ReleaseToString(sb);

                        Tracing.Log.Hub.TraceVerbose(
                                                     tc: tc =>
                                                     {
                                                         // Inside the trace callback, the cached string
                                                         // changes only when the summary text changes. When
                                                         // it does, the event tag is added if this host is
                                                         // alone or its id sorts first in the summary.
                                                         if (loadString != m_loadSummaryString)
                                                         {
                                                             m_loadSummaryString = loadString;
                                                             if (totalPeers == 1 || loadSummary[0].Key == HostId)
                                                             {
                                                                 tc.Add("*Event");
                                                             }
                                                         }

                                                         // Each group's total is added as a separate trace
                                                         // field.
                                                         foreach (var kvp in sumCountsByGroup)
                                                         {
                                                             tc.Add(kvp.Key, kvp.Value.ToString(CultureInfo.InvariantCulture));
                                                         }
                                                     },
                                                     EventName: "LoadSummary",
                                                     TotalPeers: totalPeers,
                                                     TotalClients: totalClients,
                                                     message: "RpcHubServer.OnSequencedTimerAsync - Load summary: \n" + loadString);
                    }
                }
            }
            catch (Exception x)
            {
                if (!IsDisposed)
                {
                    Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnSequencedTimerAsync - Error: {0}", x);
                }
            }
        }
        #endregion

        #region RpcHubServerEventArgs

        /// <summary>
        /// Called on after the rpc client is created but before attempting to connect.
        /// </summary>
        /// <param name="eventArgs">Contains information about the event.</param>
        protected override async Task OnClientConnectingAsync(RpcHubClientConnectingEventArgs eventArgs)
        {
            // Only adds debug entry and exit tracing around the base behavior.
            using (Tracing.Log.HubDebug.TraceEntryExit())
            {
                await base.OnClientConnectingAsync(eventArgs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Called after a connection attempt fails.
        /// </summary>
        /// <param name="eventArgs">Contains information about the event.</param>
        protected override async Task OnClientConnectingFailedAsync(RpcHubClientConnectingFailedEventArgs eventArgs)
        {
            // Only adds debug entry and exit tracing around the base behavior.
            using (Tracing.Log.HubDebug.TraceEntryExit())
            {
                await base.OnClientConnectingFailedAsync(eventArgs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Called once the client has connected, but before registration and handling of connection requests;
        /// </summary>
        /// <param name="eventArgs">Contains information about the event.</param>
        protected override async Task OnClientConnectionAcceptedAsync(RpcHubClientConnectionAcceptedEventArgs eventArgs)
        {
            // Only adds debug entry and exit tracing around the base behavior.
            using (Tracing.Log.HubDebug.TraceEntryExit())
            {
                await base.OnClientConnectionAcceptedAsync(eventArgs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Called after a client has connected, been accepted and registered.
        /// </summary>
        /// <param name="eventArgs">Contains information about the event.</param>
        protected override async Task OnClientConnectedAsync(RpcHubClientConnectedEventArgs eventArgs)
        {
            // Each step has its own try, so a failing step does not skip the next. Base handling
            // runs first, then the owner tells its gateway clients about the new peer, then the
            // mesh monitor counts a node added.
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                try
                {
                    await base.OnClientConnectedAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientConnectedAsync - Error: {0}", e);
                    }
                }

                try
                {
                    m_ownerRpcHubServer.MulticastAddedVirtualServerToAllGatewayClients(eventArgs.Connection);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientConnectedAsync - Error: {0}", e);
                    }
                }

                // Null until the monitor's delayed start completes, and again after stop.
                if (m_meshMonitor != null)
                {
                    try
                    {
                        m_meshMonitor.NodeAdded();
                    }
                    catch (Exception e)
                    {
                        if (!IsDisposed)
                        {
                            Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientConnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when a client has disconnected.
        /// </summary>
        /// <param name="eventArgs">Contains information about the event.</param>
        protected override async Task OnClientDisconnectedAsync(RpcHubClientDisconnectedEventArgs eventArgs)
        {
            // The order mirrors the connected hook: gateway clients hear of the removal before
            // base handling runs, and the monitor then counts a node removed.
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                try
                {
                    m_ownerRpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients(eventArgs.Connection);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientDisconnectedAsync - Error: {0}", e);
                    }
                }

                try
                {
                    await base.OnClientDisconnectedAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientDisconnectedAsync - Error: {0}", e);
                    }
                }

                if (m_meshMonitor != null)
                {
                    try
                    {
                        m_meshMonitor.NodeRemoved();
                    }
                    catch (Exception e)
                    {
                        if (!IsDisposed)
                        {
                            Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnClientDisconnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the mesh changes (node added or removed)
        /// </summary>
        /// <param name="eventArgs">Provides information about the event.</param>
        /// <returns>A task.</returns>
        protected internal virtual async Task OnMeshChangedAsync(RpcHubInterGatewayMeshChangedEventArgs eventArgs)
        {
            using (Tracing.Log.Hub.TraceEntryExit("RpcHubServer.OnMeshChangedAsync"))
            {
                try
                {
                    // The delegate is copied to a local, so a handler removed between the null
                    // check and the call cannot leave a null delegate.
                    var meshChanged = MeshChangedAsync;
                    if (meshChanged != null)
                    {
                        //Call the handlers
                        await meshChanged.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubServer.OnMeshChanged - Error: {0}", e);
                    }
                }
            }
        }
        #endregion

        #region RpcServerEventArgs
        /// <summary>
        /// Called when a new client connection is pending.
        /// </summary>
        /// <param name="eventArgs">Contains information about the client.</param>
        protected override async Task OnServerAcceptConnectionAsync(RpcHubServerAcceptConnectionEventArgs eventArgs)
        {
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                // Mirror of the ordinal rule: a caller sorting before this host should have been
                // dialed by us, so it is rejected with 409 as a wake-up signal and the sequenced
                // timer runs at once, which makes this gateway connect out. This compare uses the
                // same plain ordinal ordering as the dial rule, so both sides agree on who dials.
                if (string.CompareOrdinal(eventArgs.HostId, m_hostId) < 0)
                {
                    // The description must match the text WakeUpPeersAsync checks for; otherwise
                    // the caller treats the rejection as a failure and keeps retrying.
                    eventArgs.Reject(409, RpcGatewayServerAcceptConnectionRejectedDescription);
                    Tracing.Log.Hub.TraceInformation("RpcHubClient.OnServerAcceptConnectionAsync - Wakeup call received (from '{0}' to '{1}')", eventArgs.HostId, m_hostId);
                    await m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, true, true).ConfigureAwait(false);
                    return;
                }

                // Callers that sort at or after this host, including an equal id, go through the
                // normal accept path.
                await base.OnServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// is called when server is about to connect a client to give a chance for users to prepare their object
        /// </summary>
        /// <param name="eventArgs">Contains information about the client.</param>
        protected override async Task OnServerConnectingAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                await base.OnServerConnectingAsync(eventArgs).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Called when a client has connected, been accepted and registered.
        /// </summary>
        /// <param name="eventArgs">Contains information about the client.</param>
        protected override async Task OnServerConnectedAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            // Same three isolated steps as the client-side connected hook, for peers that dialed
            // in.
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                try
                {
                    await base.OnServerConnectedAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerConnectedAsync - Error: {0}", e);
                    }
                }

                try
                {
                    m_ownerRpcHubServer.MulticastAddedVirtualServerToAllGatewayClients(eventArgs.Connection);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerConnectedAsync - Error: {0}", e);
                    }
                }

                if (m_meshMonitor != null)
                {
                    try
                    {
                        m_meshMonitor.NodeAdded();
                    }
                    catch (Exception e)
                    {
                        if (!IsDisposed)
                        {
                            Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerConnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when a client has disconnected.
        /// </summary>
        /// <param name="eventArgs">Contains information about the client.</param>
        protected override async Task OnServerDisconnectedAsync(RpcHubServerDisconnectedEventArgs eventArgs)
        {
            // Same order as the client-side disconnect hook, for peers that dialed in.
            using (Tracing.Log.Hub.TraceEntryExit())
            {
                try
                {
                    m_ownerRpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients(eventArgs.Connection);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerDisconnectedAsync - Error: {0}", e);
                    }
                }

                try
                {
                    await base.OnServerDisconnectedAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerDisconnectedAsync - Error: {0}", e);
                    }
                }

                if (m_meshMonitor != null)
                {
                    try
                    {
                        m_meshMonitor.NodeRemoved();
                    }
                    catch (Exception e)
                    {
                        if (!IsDisposed)
                        {
                            Tracing.Log.Hub.TraceError("RpcHubInterGateway.OnServerDisconnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        ///     Creates the internal rpc client.
        /// </summary>
        protected override Obrotro.Networking.WebSocket.Rpc.RpcClient CreateInternalRpcClient()
        {
            // Peer links this host dials use the inter-gateway client, which forwards traffic to
            // the owner server's connections.
            return new InterGatewayRpcClient(this, m_rpcOptions);
        }

        internal override InternalRpcServer CreateInternalRpcServer()
        {
            // Peer links this host accepts use the inter-gateway server, with the same forwarding
            // lookup.
            return new InterGatewayRpcServer(this, m_rpcOptions);
        }

        /// <summary>
        /// Notify connection has initiated a call after we sent ForwardRequest to a server which was not available.
        /// </summary>
        internal override void HandleForwardTargetNotFound(RpcHubConnection rpcHubConnection, string destinationId)
        {
            using (Tracing.Log.Hub.TraceEntryExit("RpcHubInterGateway.HandleForwardTargetNotFound - For: [{0}]", rpcHubConnection))
            {
                try
                {
                    // Tells the peer that sent the forward request that the target was missing
                    // here; the peer receives it as ForwardFailedOneWay.
                    rpcHubConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).ForwardFailedOneWay(new RpcGatewayForwardFailedRequest {ConnectionId = destinationId});
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.HandleForwardTargetNotFound - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Notify peer connection has initiated a call after it sent forward request to us and we could not find destination group.
        /// </summary>
        internal void PropagateGatewayDestinationNotFound(RpcHubConnection interGatewayConnection, string connectionId)
        {
            using (Tracing.Log.Hub.TraceEntryExit("RpcHubInterGateway.PropagateGatewayDestinationNotFound - From: [{0}], ConnectionId='{1}'", interGatewayConnection, connectionId))
            {
                try
                {
                    // Sent back to the peer that forwarded the call; it arrives there as
                    // DispatchFailedOneWay.
                    interGatewayConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).DispatchFailedOneWay(new RpcGatewayDispatchFailedRequest {ConnectionId = connectionId});
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.PropagateGatewayDestinationNotFound - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Notify peer connection has initiated a call after it sent forward request to us and we could not find destination group.
        /// </summary>
        internal void PropagateClientDispatchFailed(RpcHubConnection serverConnection, string connectionId)
        {
            using (Tracing.Log.Hub.TraceEntryExit("RpcHubInterGateway.PropagateClientDispatchFailed - From: [{0}]", serverConnection))
            {
                try
                {
                    // The id is looked up first among the links this host dialed, then among the
                    // links it accepted; an unknown id sends nothing. The peer is given the server
                    // connection's id.
                    if (m_rpcClient.m_connections.TryGetValue(connectionId, out var destinationConnection) || m_rpcServer.m_connections.TryGetValue(connectionId, out destinationConnection))
                    {
                        destinationConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).ClientDispatchFailedOneWay(new RpcGatewayDispatchFailedRequest {ConnectionId = serverConnection.ConnectionId});
                    }
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.PropagateClientDispatchFailed - Error: {0}", e);
                    }
                }
            }
        }


        #region Method called before and after check connections

        /// <summary>
        /// Populate checkConnections use for InterGateway logic. e.g, GatewayClientsByGroup
        /// </summary>
        /// <param name="request">Check connection request data.</param>
        internal override void BeforeCallingCheckConnection(RpcHubCheckConnectionRequest request)
        {
            // Outgoing check-connection requests carry an array snapshot of this host's per-group
            // counts.
            request.GatewayClientsByGroup = m_connectedClientsByGroup.CollectionToVector();
        }

        /// <summary>
        /// Update checkConnection use for InterGateway logic. e.g, GatewayClientsByGroup
        /// </summary>
        /// <param name="rpcHubConnection">Check connection request data.</param>
        /// <param name="reply">The reply</param>
        /// <param name="request">The request</param>
        internal override Task HandleCheckConnectionAsync(RpcHubConnection rpcHubConnection,
                                                          RpcHubCheckConnectionRequest request,
                                                          RpcHubCheckConnectionReply reply)
        {
            // On an incoming request, the caller's counts replace those stored for the link, and
            // the reply returns this host's counts, so both sides refresh in one exchange.
            rpcHubConnection.GatewayClientsByGroup = request.GatewayClientsByGroup;
            reply.GatewayClientsByGroup = m_connectedClientsByGroup.CollectionToVector();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update checkConnection use for InterGateway logic. e.g, GatewayClientsByGroup
        /// </summary>
        /// <param name="rpcHubConnection">Connection we received the reply.</param>
        /// <param name="reply">the reply.</param>
        internal override void AfterCallingCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionReply reply)
        {
            // The reply's counts replace those stored for the link that answered.
            rpcHubConnection.GatewayClientsByGroup = reply.GatewayClientsByGroup;
        }

        /// <summary>
        /// Calculate total number of gateway clients belonging the groupName
        /// </summary>
        internal (int total, int smallestLoad) GetTotalGatewayClients(string groupName)
        {
            Tracing.Log.Hub.TraceEntry("RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}]", groupName);

            // Sums the group's count over the peers that report it plus this host, and
            // smallestLoad is the least among those. Example: peers reporting 3 and 5 with this
            // host at 2 give (10, 2). A group no peer reports gives (mine, mine), and a missing
            // local entry counts as 0.
            var total = 0;
            var smallestLoad = int.MaxValue;
            foreach (var connection in m_connections)
            {
                var gatewayClientsCount = connection.GatewayClientsByGroup;
                if (gatewayClientsCount != null)
                {
                    foreach (var kvp in gatewayClientsCount)
                    {
                        if (kvp.Key == groupName)
                        {
                            total += kvp.Value;
                            if (kvp.Value < smallestLoad)
                            {
                                smallestLoad = kvp.Value;
                            }

                            Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, HostId='{1}, Load={2}, PeersTotal={3}, SmallestLoad={4}]", groupName, connection.HostId, kvp.Value, total, smallestLoad);
                            // Only the first matching key of each peer is used.
                            break;
                        }
                    }
                }
            }

            m_connectedClientsByGroup.TryGetValue(groupName, out var mine);
            var totalWithMine = mine + total;
            if (mine < smallestLoad)
            {
                smallestLoad = mine;
            }

            Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, HostId='{1}, Load={2}, PeersTotal={3}, SmallestLoad={4}]", groupName, m_hostId, mine, totalWithMine, smallestLoad);
            Tracing.Log.Hub.TraceExit("RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, Peers={1}, Mine={2}, Total={3}, SmallestLoad={4}]", groupName, total, mine, totalWithMine, smallestLoad);

            return (totalWithMine, smallestLoad);
        }

        /// <summary>
        /// Get identity for peer gateways server with the least amount of loads.
        /// </summary>
        /// <param name="groupName">GroupName</param>
        internal KeyValuePair<string, int> GetLeastLoadedServer(string groupName)
        {
            Tracing.Log.Hub.TraceEntry("RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}]", groupName);

            // Looks only at peers, never at this host. If no peer reports the group, the result is
            // a null host id with int.MaxValue; on a tie the earlier peer in the array wins
            // because the comparison is strict.
            string? hostId = null;
            var min = int.MaxValue;
            foreach (var connection in m_connections)
            {
                var gatewayClientsCount = connection.GatewayClientsByGroup;
                if (gatewayClientsCount != null)
                {
                    foreach (var kvp in gatewayClientsCount)
                    {
                        if (kvp.Key == groupName)
                        {
                            if (kvp.Value < min)
                            {
                                min = kvp.Value;
                                hostId = connection.HostId;
                            }

                            Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}, HostId='{1}, Load={2}, Min={3}]", groupName, connection.HostId, kvp.Value, min);
                            break;
                        }
                    }

                    // A load of zero cannot be beaten, so the scan stops there.
                    if (min == 0)
                    {
                        break;
                    }
                }
            }

            Tracing.Log.Hub.TraceExit("RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}, Result='{1}', Min={2}]", groupName, hostId!, min);

            return new KeyValuePair<string, int>(hostId!, min);
        }
        #endregion

        #region Rebalance logic
        private void BeforeRebalanceOneWay(RpcHubConnection interGatewayConnection, RpcGatewayBeforeRebalanceRequest request)
        {
            try
            {
                // A peer's claim replaces the stored one only if its timestamp is later; equal or
                // older claims are ignored, so the latest claim wins whatever order the messages
                // arrive in.
                lock (ThisLock)
                {
                    if (request.Timestamp > m_lastRebalance)
                    {
                        m_lastRebalance = request.Timestamp;
                        m_lastRebalanceHostId = interGatewayConnection.HostId;
                        Tracing.Log.Hub.TraceInformation("RpcHubInterGateway.BeforeRebalanceOneWay - Update [LastRebalance='{0}', LastRebalanceHostId={1}]", m_lastRebalance, m_lastRebalanceHostId);
                    }
                    else
                    {
                        Tracing.Log.Hub.TraceInformation("RpcHubInterGateway.BeforeRebalanceOneWay - Keep [LastRebalance='{0}', LastRebalanceHostId={1}] Ignore request with [LastRebalance='{2}', LastRebalanceHostId={3}]", m_lastRebalance, m_lastRebalanceHostId, request.Timestamp, interGatewayConnection.HostId);
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsDisposed)
                {
                    Tracing.Log.Hub.TraceError("RpcHubInterGateway.BeforeRebalanceOneWay - From: [{0}]. Error: {1}", interGatewayConnection, e);
                }
            }
        }

        internal string? AdvertiseRebalanceIntent()
        {
            DateTime rebalance;
            // If any claim was made within RebalanceInterval, returns that claimant's host id and
            // this host must wait. Otherwise it records its own claim with the current UTC time,
            // sends it to each peer link and returns null, which allows the rebalance. Example:
            // with a 300-second interval, a peer's claim 120 seconds ago returns that peer's id,
            // while one 400 seconds ago lets this host claim.
            lock (ThisLock)
            {
                var now = DateTime.UtcNow;
                var elapsedSinceLastRebalance = now - m_lastRebalance;
                if (elapsedSinceLastRebalance < m_ownerRpcHubServer.Options.RebalanceInterval)
                {
                    Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.CanRebalance - Return: '{0}' because it advertised at {1} ({2} seconds ago)", m_lastRebalanceHostId, m_lastRebalance, elapsedSinceLastRebalance.TotalSeconds);
                    return m_lastRebalanceHostId;
                }

                // The claim is recorded under the lock before any message goes out, so a second
                // local call within the interval already sees it.
                m_lastRebalance = now;
                m_lastRebalanceHostId = m_ownerRpcHubServer.HostId;
                rebalance = now;
            }

            // A send failure to one peer is traced and neither stops the other sends nor undoes
            // the claim.
            foreach (var connection in m_connections)
            {
                try
                {
                    Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.CanRebalance - Advertising rebalance intent to: '{0}'", connection.HostId);
                    connection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).BeforeRebalanceOneWay(new RpcGatewayBeforeRebalanceRequest {Timestamp = rebalance});
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Hub.TraceError("RpcHubInterGateway.AdvertiseRebalanceIntent - Error: {0}", e);
                    }
                }
            }

            return null;
        }

        internal TimeSpan TimeElapsedSinceLastRebalance()
        {
            TimeSpan elapsed;
            lock (ThisLock)
            {
                // Before any claim the timestamp holds DateTime's default, so the elapsed time is
                // very large.
                elapsed = DateTime.UtcNow - m_lastRebalance;
            }

            Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.CanRebalance - Return: {0}", elapsed);
            return elapsed;
        }

        internal string? CanRebalance()
        {
            lock (ThisLock)
            {
                // Returns the last claimant's id when it belongs to another host, and null when it
                // is this host. Before any claim the stored id is null, so the result is null then
                // as well.
                if (m_ownerRpcHubServer.m_hostId != m_lastRebalanceHostId)
                {
                    Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.CanRebalance - HostId='{0}' LastRebalanceHostId='{1}'", m_ownerRpcHubServer.m_hostId, m_lastRebalanceHostId);
                    return m_lastRebalanceHostId;
                }

                Tracing.Log.Hub.TraceVerbose("RpcHubInterGateway.CanRebalance - Return null because LastRebalanceHostId='{0}' has not changed", m_lastRebalanceHostId);
                return null;
            }
        }

        #endregion

        #region InternalStopAsync
        /// <summary>
        /// Internal Stop.
        /// </summary>
        /// <param name="timeout">Timeout to wait.</param>
        /// <returns>A task.</returns>
        protected override async Task InternalStopAsync(TimeSpan timeout)
        {
            using (Tracing.Log.RpcDebug.TraceEntryExit())
            {
                // Disposes the mesh monitor, stops the base with the remaining time, then throws
                // whatever failed; the tracker is set with a one-second minimum for the time it
                // passes on.
                var timeoutTracker = new TimeoutTracker(timeout) {MinTimeLeft = Constants.TimeSpanOneSecond};
                List<Exception>? exceptions = null;

                if (m_meshMonitor != null)
                {
                    // The exchange lets only one caller take and dispose the monitor, and it
                    // clears the field the connect and disconnect hooks read.
                    var meshMonitor = Interlocked.Exchange(ref m_meshMonitor, null);
                    if (meshMonitor != null)
                    {
                        try
                        {
                            meshMonitor.Dispose();
                        }
                        catch (Exception e)
                        {
                            (exceptions ??= new List<Exception>()).Add(e);
                        }
                    }
                }

                try
                {
                    await base.InternalStopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false);
                }
                catch (AggregateException e)
                {
                    // With no earlier error, the base's AggregateException is rethrown unchanged;
                    // otherwise its inner exceptions join the list.
                    if (exceptions == null)
                    {
                        throw;
                    }

                    exceptions.AddRange(e.InnerExceptions);
                }
                catch (Exception e)
                {
                    (exceptions ??= new List<Exception>()).Add(e);
                }

                if (exceptions != null)
                {
                    // A single collected exception is thrown as itself, and several are wrapped in
                    // a new AggregateException.
                    throw exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
                }
            }
        }
        #endregion
        #endregion
    }
}
