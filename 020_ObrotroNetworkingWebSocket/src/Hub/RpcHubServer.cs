using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Hub
{
    /// <summary>
    /// RpcHubServer
    /// </summary>
    public class RpcHubServer : RpcHubClient
    {
        #region Private

        /// <summary>
        /// Passed as the last argument of every TC created in this class, so all of its trace calls
        /// carry one fixed source path.
        /// </summary>
        private const string TraceFilePath = @"C:\tc\work\b56718ccd5b5dc49\libs\csharp\websocket\src\hub\RpcHubServer.cs";

        /// <summary>
        /// The listening server created by StartServerAsync. It is null before start, and
        /// InternalStopAsync sets it back to null through Interlocked.Exchange. Members such as the
        /// server inspectors and the channel lookups read it without a null check.
        /// </summary>
        internal RpcHubServer.InternalRpcServer m_rpcServer;
        
        #endregion Private

        #region Protected

        /// <summary>
        /// Written only through the Options setter, which assigns m_clientOptions in the same
        /// statement, so the server and client halves of the hub read the same options instance.
        /// </summary>
        protected RpcHubServerOptions m_serverOptions;

        #endregion Protected

        #region Properties

        #region Public

        /// <summary>
        /// Returns the options that StartServerAsync stored. When null was passed to start, this is
        /// the default options object built there.
        /// </summary>
        public RpcHubServerOptions Options
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_serverOptions; }
            // Assigning both fields keeps the server and client sides on one instance. This
            // matters because StartServerAsync refuses to start when a running client holds a
            // different options reference.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected set { m_clientOptions = m_serverOptions = value; }
        }

        /// <summary>
        /// Pushes the value to both the server and the client RPC objects, so traces from either
        /// side carry the same value. StartServerAsync assigns m_tcms directly and copies it to the
        /// server itself, without going through this setter.
        /// </summary>
        public string Tcms
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_tcms; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Null is stored as an empty string, so the field and both RPC objects never
                // receive null from this setter.
                m_tcms = value ?? string.Empty;
                // Before StartServerAsync there is no server. The value is kept in m_tcms,
                // although StartServerAsync later overwrites it with BuildTcms().
                if (m_rpcServer != null)
                {
                    m_rpcServer.Tcms = m_tcms;
                }
                if (m_rpcClient != null)
                {
                    m_rpcClient.Tcms = m_tcms;
                }
            }
        }

        #endregion Public

        #endregion Properties

        #region Events

        #region Public

        /// <summary>
        /// Raised by OnServerAcceptConnectionAsync during the handshake, before any
        /// RpcHubConnection exists. Handlers decide acceptance through the event args, and any
        /// exception they throw is logged and dropped.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerAcceptConnectionEventArgs> ServerAcceptConnectionAsync;
        /// <summary>
        /// Raised after the new connection has been registered under its host id, and after a
        /// replaced connection, if any, was told to disconnect. The args carry the new connections
        /// revision and the replaced connection id.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerConnectedEventArgs> ServerConnectingAsync;
        /// <summary>
        /// Raised after the base server has processed the connection, using the same args object
        /// that ServerConnectingAsync received.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerConnectedEventArgs> ServerConnectedAsync;
        /// <summary>
        /// Raised after the connection has been removed from the host map, unless it had been
        /// replaced. Handler exceptions are logged and dropped.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerDisconnectedEventArgs> ServerDisconnectedAsync;
        /// <summary>
        /// Shared by the request/response and the one-way property paths. Exceptions from its
        /// handlers reach the remote caller only on the request/response path.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerPropertiesReceivedEventArgs> ServerPropertiesReceivedAsync;
        /// <summary>
        /// Raised from CheckConnectionAsync when the client sends a request, so handlers can return
        /// a newer servers list.
        /// </summary>
        public event AsyncEventHandler<RpcHubQueryServersListEventArgs> QueryServersListAsync;

        #endregion Public

        #endregion Events

        #region Public

        /// <summary>
        /// RpcHubServer.GetServerInstance
        /// </summary>
        /// <param name="instanceName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RpcHubServer GetServerInstance(string instanceName = "")
        {
            // The lambda captures instanceName, so any instance it creates carries the same name
            // that was used for the lookup.
            return GetInstance(instanceName, () => new RpcHubServer(instanceName));
        }

        /// <summary>
        /// RpcHubServer Constructor
        /// </summary>
        /// <param name="instanceName"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected RpcHubServer(string instanceName) : base(instanceName)
        {
            // Registers the proxy used to call back into connected clients and the
            // RpcHubServerTarget service that answers them. ClearServices and ClearProxies keep
            // only ids starting with '*', so whether these two survive a clear depends on the
            // values of the two service id constants.
            m_rpcOptions.AddProxies(new RpcProxy<IRpcHubClient> { m_serviceId = RpcHubClientServiceId });
            // RpcHubServerTarget is created per connection by the RPC layer. Its Connected
            // callback binds it to this hub through the server Tag set in StartServerAsync.
            m_rpcOptions.AddServices(new RpcService<IRpcHubServer, RpcHubServerTarget> { m_serviceId = RpcHubServerServiceId });
        }

        /// <summary>
        /// True only between a StartServerAsync call that received an interGateway and the
        /// InternalStopAsync that clears m_interGateway.
        /// </summary>
        public bool IsGatewayServer { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_interGateway != null; }

        /// <summary>
        /// It must be set before CreateInternalRpcServer runs, because that method reads it to
        /// choose GatewayRpcServer over InternalRpcServer.
        /// </summary>
        internal RpcHubInterGateway m_interGateway;

        public RpcHubInterGateway InterGateway { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_interGateway; }

        /// <summary>
        /// Returns this so calls can be chained. The additions go into m_rpcOptions, the same
        /// object StartServerAsync passes to the server it creates.
        /// </summary>
        public RpcHubServer AddServices(params RpcService[] services)
        {
            // StartServerAsync calls this as well, to add the gateway service when running as a
            // gateway.
            m_rpcOptions.AddServices(services);
            return this;
        }

        public RpcHubServer AddProxies(params RpcProxy[] proxies)
        {
            m_rpcOptions.AddProxies(proxies);
            return this;
        }

        public RpcHubServer ClearServices()
        {
            // Keeps only inbound services whose id begins with '*', using an ordinal comparison.
            // For example, ids "*hub" and "orders" leave only "*hub".
            m_rpcOptions.Inbound = m_rpcOptions.Inbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        public RpcHubServer ClearProxies()
        {
            // Applies the same '*'-prefix rule as ClearServices, but to the outbound proxy list.
            m_rpcOptions.Outbound = m_rpcOptions.Outbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        /// <summary>
        /// Forwards the types to m_rpcOptions and returns this for chaining. AddDecoderKnownTypes
        /// below works the same way for the decoder.
        /// </summary>
        public RpcHubServer AddEncoderKnownTypes(params Type[] knownTypes)
        {
            m_rpcOptions.AddEncoderKnownTypes(knownTypes);
            return this;
        }

        public RpcHubServer AddDecoderKnownTypes(params Type[] knownTypes)
        {
            m_rpcOptions.AddDecoderKnownTypes(knownTypes);
            return this;
        }

        /// <summary>
        /// RpcHubServer.StartServerAsync
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public Task StartServerAsync(string hostId, RpcHubServerOptions options)
        {
            // Starts without gateway support: no inter-gateway, no URI source and no inter-gateway
            // options.
            return StartServerAsync(hostId, options, null, null, null);
        }

        /// <summary>
        /// Starts listening, either alone or alongside a client that is already running with the
        /// same host id and options. When interGateway is given, it also joins the gateway mesh
        /// after the listener is up.
        /// </summary>
        public virtual async Task StartServerAsync(string hostId, RpcHubServerOptions options, RpcHubInterGateway interGateway
                                                 , RpcHubGetUrisToConnectTo getInterGatewayUris, RpcHubInterGatewayOptions interGatewayOptions)
        {
            // Both argument checks run before any state changes, so a bad call leaves the hub
            // untouched.
            if (hostId is null)
            {
                throw new ArgumentNullException(nameof(hostId));
            }
            // A gateway needs a source of peer URIs for StartInterGatewayAsync, so a gateway
            // without one is rejected here.
            if (interGateway != null && getInterGatewayUris == null)
            {
                throw new ArgumentNullException(nameof(getInterGatewayUris));
            }
            // The lock makes the check of m_hostId and its assignment one step, so two concurrent
            // starts cannot both pass.
            lock (this.ThisLock)
            {
                // A set host id means either the client or the server has already started.
                if (m_hostId != null)
                {
                    // If the client is running, the server may join it, but only with the same
                    // host id and the same options instance.
                    if (m_rpcClient != null)
                    {
                        if (m_hostId != hostId)
                        {
                            throw new InvalidOperationException("Server and Client must use the same HostId.");
                        }
                        else if (ReferenceEquals(m_clientOptions, options) == false)
                        {
                            throw new InvalidOperationException("Server and Client must use the same Options.");
                        }
                    }
                    else
                    {
                        // A set host id with no client means this server has already been started.
                        throw new InvalidOperationException("Already started.");
                    }
                }
                m_hostId = hostId;
            }
            m_tcms = BuildTcms();
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 340, nameof(StartServerAsync), TraceFilePath), "RpcHubServer.StartServerAsync"))
            {
                // A null options argument falls back to defaults. Every later step reads the
                // resolved object.
                if (options == null)
                {
                    options = RpcHubServerOptions.DefaultRpcHubServerOptions();
                }
                // Stores the options into both the server and the client fields through the
                // protected setter.
                Options = options;
                // The gateway service and proxy must be added before SetRpcOptions and
                // CreateInternalRpcServer run below, so that the created server includes them.
                if (interGateway != null)
                {
                    // The gateway server service is built with RpcHubServerServiceId passed to its
                    // constructor, and is registered under its own RpcGatewayServerServiceId.
                    AddServices(new RpcService<IRpcGatewayServer>(RpcHubServerServiceId) { m_serviceId = RpcGatewayServerServiceId });
                    AddProxies(new RpcProxy<IRpcGatewayClient> { m_serviceId = RpcGatewayClientServiceId });
                    m_interGateway = interGateway;
                    // This writes to the caller's options object, so the caller sees BytesEnabled
                    // turned on after start.
                    if (options.BytesEnabled == false)
                    {
                        options.BytesEnabled = true; // needed for Gateway functionality.
                        Log.Hub.TraceVerbose(new TC(m_tcms, 355, nameof(StartServerAsync), TraceFilePath)
                                                    , "RpcHubServer.StartServerAsync - Coerced BytesEnabled = True because it's needed for Gateway server functionality.");
                    }
                }

                // Runs only after every service, proxy and option change above has been made.
                SetRpcOptions();

                // From here on m_rpcServer is set, so the members that dereference it work even
                // before listening starts.
                m_rpcServer = CreateInternalRpcServer();
                m_rpcServer.SendTimeout = m_serverOptions.SendTimeout;
                m_rpcServer.ServerKeepAliveInterval = m_serverOptions.ServerKeepAliveInterval;
                // RpcHubServerTarget and RpcHubBytesTarget recover this hub by casting
                // eventArgs.Connection.Owner.Tag, which is this value.
                m_rpcServer.Tag = this;
                m_rpcServer.Tcms = m_tcms;
                // The time-skew checks in RpcServer_ServerAcceptConnectionAsync use this object
                // for their warning, error and failure traces.
                m_rpcServer.m_support = new Support("WebSocket_" + m_instanceName, null);
                // prefixes is the options' own Urls array, so the trailing slashes added below are
                // written back into the options.
                var prefixes = m_serverOptions.Urls;
                // Each prefix gets exactly one trailing slash if it lacks one. For example, a
                // prefix ending in "hub" becomes "hub/", while "hub/" stays unchanged.
                for (int i = prefixes.Length - 1; i >= 0; i--)
                {
                    if (!prefixes[i].EndsWith("/", StringComparison.Ordinal))
                    {
                        prefixes[i] += "/";
                    }

                    Log.Hub.TraceInformation(new TC(m_tcms, 376, nameof(StartServerAsync), TraceFilePath), "RpcHubServer.StartServerAsync - Url[{0}]='{1}'", i, prefixes[i]);
                }

                // Only non-gateway servers clear their host map when the listener restarts. A
                // gateway keeps its registrations.
                if (IsGatewayServer == false)
                {
                    // We want to clear out the m_connectionsByHostId -- which will be repopulated when the Client ConnectAsync handshake arrives
                    m_rpcServer.RestartedAsync += RpcServer_RestartedAsync;
                }

                // Runs the base client startup before the listener opens, so the hub is
                // initialized before the first connection is accepted.
                await EnsureStartedAsync().ConfigureAwait(false);

                // From this call on, incoming connections can reach the accept handler.
                await m_rpcServer.StartServerAsync(options.ListenerThreads, prefixes).ConfigureAwait(false);

                // The inter-gateway starts only after the listener. Init must follow it, because
                // Init reads the inter-gateway's own client and server connection maps.
                if (m_interGateway != null)
                {
                    await m_interGateway.StartInterGatewayAsync(this, hostId, getInterGatewayUris, interGatewayOptions).ConfigureAwait(false);
                    ((GatewayRpcServer)m_rpcServer).Init();
                }
            }
        }

        /// <summary>
        /// Fires the ServersUpdated event for all our connected clients to refresh their Servers List.
        /// This method is aggressive: the force flag will cause clients to refresh even if Revision Number hasn't changed on an active list property.
        /// </summary>
        /// <param name="newRevision">The revision number of the new Servers List, determines whether clients actually refresh or not.</param>
        /// <param name="force">Clients to refresh regardless of whether our revision number has changed.</param>
        /// <returns></returns>
        public Task<IDictionary<RpcHubConnection, Object>> RefreshServersListAsync(Int64 newRevision, Boolean force = false)
        {
            // Uses SequentialDisconnectInterval from the options as the stagger between clients.
            return RefreshServersListAsync(newRevision, m_serverOptions.SequentialDisconnectInterval, force);
        }

        /// <summary>
        /// Fires the ServersUpdated event for all our connected clients to refresh their Servers List.
        /// This method is aggressive: the force flag will cause clients to refresh even if Revision Number hasn't changed on an active list property.
        /// </summary>
        /// <param name="newRevision">The revision number of the new Servers List, determines whether clients actually refresh or not.</param>
        /// <param name="staggerInterval">Time to wait between asking each client, to stagger client requests.</param>
        /// <param name="force">Clients to refresh regardless of whether our revision number has changed.</param>
        /// <returns></returns>
        public async Task<IDictionary<RpcHubConnection, Object>> RefreshServersListAsync(Int64 newRevision, TimeSpan staggerInterval, Boolean force = false)
        {
            // A negative interval is treated as zero, so every client gets a zero delay.
            if (staggerInterval <= TimeSpan.Zero)
            {
                staggerInterval = TimeSpan.Zero;
            }
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 433, nameof(RefreshServersListAsync), TraceFilePath), "RpcHubServer.RefreshServersListAsync - Force={0}", force))
            {
                // Filled from concurrent tasks. Each value is either the client's reply revision
                // (a boxed long) or the exception that call threw.
                var results = new ConcurrentDictionary<RpcHubConnection, Object>();
                // Shared counter. Each task adds interval to it atomically, so the clients receive
                // delays of 1×, 2×, 3× the interval and so on. For example, with 200 ms and three
                // clients the delays are 200, 400 and 600 ms, in the order the tasks reach this
                // point.
                var delay = 0;
                // The cast drops fractional milliseconds, so 1.9 ms becomes 1.
                var interval = (int)staggerInterval.TotalMilliseconds;
                // At most ProcessorCount × 8 calls run at once. For example, on 4 processors that
                // is 32 clients in flight.
                using (var semaphore = new SemaphoreSlim(Environment.ProcessorCount * 8))
                {
                    // Virtual connections are skipped. The query is enumerated once, when WhenAll
                    // starts the tasks.
                    await Task.WhenAll(
                        from rpcHubConnection in m_connections
                        where rpcHubConnection.IsVirtual == false
                        select Task.Run(async () =>
                        {
                            await semaphore.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                // The delay is computed only after the semaphore is acquired, so
                                // the delay order follows the order of acquisition. The server
                                // sends the delay to the client and does not wait itself.
                                var request = new RpcHubRefreshServersListRequest() { NewRevisionNumber = newRevision, Force = force, Delay = TimeSpan.FromMilliseconds(Interlocked.Add(ref delay, interval)) };
                                // The trace lambda below captures this variable, so the timing
                                // record shows the revision from the reply, or 0 if the call
                                // failed.
                                long currentRevision = 0L;
                                Log.Hub.TraceInformation(new TC(m_tcms, 453, nameof(RefreshServersListAsync), TraceFilePath), "RpcHubServer.RefreshServersListAsync - [HostId='{0}', ConnectionId='{1}'] Sending...", rpcHubConnection.HostId, rpcHubConnection.ConnectionId);
                                using (Log.Hub.TracePerformance(new TC(m_tcms, 454, nameof(RefreshServersListAsync), TraceFilePath),
                                    sw => string.Format(CultureInfo.InvariantCulture, "RpcHubServer.RefreshServersListAsync - [HostId='{0}', ConnectionId='{1}', CurrentRevision={2}] Took: {3}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, currentRevision, ((Stopwatch)sw).Elapsed)))
                                {
                                    // Calls the client's RefreshServersListAsync on the hub-client
                                    // channel, with the revision, the force flag and the delay.
                                    var reply = await rpcHubConnection.Connection.GetChannel<IRpcHubClient>(RpcHubClientServiceId).RefreshServersListAsync(request).ConfigureAwait(false);
                                    currentRevision = reply.CurrentRevisionNumber;
                                    results.TryAdd(rpcHubConnection, currentRevision);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure is stored instead of thrown, so one bad client does
                                // not fault WhenAll or stop the others.
                                results.TryAdd(rpcHubConnection, e);
                                // Errors are not traced once the hub is disposed.
                                if (IsDisposed == false)
                                {
                                    Log.Hub.TraceError(new TC(m_tcms, 466, nameof(RefreshServersListAsync), TraceFilePath), "RpcHubServer.RefreshServersListAsync - [HostId='{0}', ConnectionId='{1}'] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, e);
                                }
                            }
                            finally
                            {
                                // Released in finally, so a failed call still frees its slot for
                                // the next client.
                                semaphore.Release();
                            }
                        })).ConfigureAwait(false);
                }
                // The dictionary holds at most one entry per non-virtual connection, with a
                // revision on success or an exception on failure.
                return results;
            }
        }

        /// <summary>
        /// Prevents them from reconnecting to us for a short period, as if <see cref="RpcHubServerOptions.PreReplaceRejectDelay"/> elapsed.
        /// Disconnects all connected clients in a staggered fashion (based on <see cref="RpcHubServerOptions.FastDisconnectInterval"/> mode property).
        /// Will give clients a chance to use their X-RpcHub-ReplacedBy headers to transition to the new server -- if desired.
        /// </summary>
        /// <param name="properties">Optional - Additional properties to include with the handshake.</param>
        /// <param name="closeStatusDescription">To overwrite the default "Pre Disconnect".</param>
        /// <returns>A dictionary of the results from attempting to disconnect all clients.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectNonGatewayClientsAsync(DynamicProperties properties = null, string closeStatusDescription = null)
        {
            // Targets every real connection that is not a gateway client, using the interval from
            // the options.
            return DisconnectSequentiallyAsync(item => !item.IsGatewayClient && !item.IsVirtual, m_serverOptions.SequentialDisconnectInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Prevents them from reconnecting to us for a short period, as if <see cref="RpcHubServerOptions.PreReplaceRejectDelay"/> elapsed.
        /// Disconnects all connected clients in a staggered fashion (based on <paramref name="staggerInterval"/>).
        /// Will give clients a chance to use their X-RpcHub-ReplacedBy headers to transition to the new server -- if desired.
        /// </summary>
        /// <param name="staggerInterval">Interval between individual client disconnects</param>
        /// <param name="properties">Optional - Additional properties to include with the handshake.</param>
        /// <param name="closeStatusDescription">To overwrite the default "Pre Disconnect".</param>
        /// <returns>A dictionary of the results from attempting to disconnect all clients.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectNonGatewayClientsAsync(TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            // Same filter as above, but with a stagger interval chosen by the caller.
            return DisconnectSequentiallyAsync(item => !item.IsGatewayClient && !item.IsVirtual, staggerInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Prevents them from reconnecting to us for a short period, as if <see cref="RpcHubServerOptions.PreReplaceRejectDelay"/> elapsed.
        /// Disconnects all connected clients in a staggered fashion (based on <see cref="RpcHubServerOptions.FastDisconnectInterval"/> model property).
        /// Will give clients a chance to use their X-RpcHub-ReplacedBy headers to transition to the new server -- if desired.
        /// </summary>
        /// <param name="properties">Optional - Additional properties to include with the handshake.</param>
        /// <param name="closeStatusDescription">To overwrite the default "Pre Disconnect".</param>
        /// <returns>A dictionary of the results from attempting to disconnect all clients.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectGatewayClientsAsync(DynamicProperties properties = null, string closeStatusDescription = null)
        {
            // Targets gateway clients only. Virtual connections are not excluded by this
            // predicate.
            return DisconnectSequentiallyAsync(item => item.IsGatewayClient, m_serverOptions.SequentialDisconnectInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Prevents them from reconnecting to us for a short period, as if <see cref="RpcHubServerOptions.PreReplaceRejectDelay"/> elapsed.
        /// Disconnects all connected clients in a staggered fashion (based on <paramref name="staggerInterval"/>).
        /// Will give clients a chance to use their X-RpcHub-ReplacedBy headers to transition to the new server -- if desired.
        /// </summary>
        /// <param name="staggerInterval">Interval between individual client disconnects</param>
        /// <param name="properties">Optional - Additional properties to include with the handshake.</param>
        /// <param name="closeStatusDescription">To overwrite the default "Pre Disconnect".</param>
        /// <returns>A dictionary of the results from attempting to disconnect all clients.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectGatewayClientsAsync(TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            // Same gateway-client filter, with a stagger interval chosen by the caller.
            return DisconnectSequentiallyAsync(item => item.IsGatewayClient, staggerInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Prevents them from reconnecting to us for a short period, as if <see cref="RpcHubServerOptions.PreReplaceRejectDelay"/> elapsed.
        /// Disconnects all connected clients in a staggered fashion (based on <paramref name="staggerInterval"/>).
        /// Will give clients a chance to use their X-RpcHub-ReplacedBy headers to transition to the new server -- if desired.
        /// </summary>
        /// <param name="predicate">Predicate to determine which connections to disconnect, or null to disconnect them all.</param>
        /// <param name="staggerInterval">Interval between individual client disconnects</param>
        /// <param name="properties">Optional - Additional properties to include with the handshake.</param>
        /// <param name="closeStatusDescription">To overwrite the default "Pre Disconnect".</param>
        /// <returns>A dictionary of the results from attempting to disconnect all clients.</returns>
        public async Task<IDictionary<RpcHubConnection, Exception>> DisconnectSequentiallyAsync(Func<RpcHubConnection, bool> predicate, TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            // For each matching connection, sends a pre-disconnect notice and then closes it.
            // Successive clients start one stagger interval apart, and the method waits for every
            // close before returning.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 566, nameof(DisconnectSequentiallyAsync), TraceFilePath), "RpcHubServer.DisconnectSequentiallyAsync"))
            {
                var results = new ConcurrentDictionary<RpcHubConnection, Exception>();
                // A negative stagger becomes zero, so all tasks start back to back.
                if (staggerInterval <= TimeSpan.Zero)
                {
                    staggerInterval = TimeSpan.Zero;
                }
                // Built once and shared by every PreDisconnectAsync call below.
                var props = new Properties() { Dictionary = (Dictionary<string, object>)properties };
                var tasks = new List<Task>();
                // Reads the m_connections array once. Connections added after this point are not
                // included.
                foreach (var rpcHubConnection in m_connections.Where(predicate))
                {
                    try
                    {
                        // The task runs the notice and the disconnect on its own, so a slow
                        // PreDisconnectAsync does not push back later clients.
                        tasks.Add(Task.Run(async () => // Don't let the  call to PreDisconnectAsync impact the stagger of the Disconnects
                        {
                            try
                            {
                                // The notice goes through the hub-client proxy channel. The
                                // disconnect in finally runs whether or not the notice succeeds.
                                var currentPeer = rpcHubConnection.GetChannel<IRpcHubClient>(RpcHubClientServiceId);
                                // Puts a ten-second send timeout on this task's caller context
                                // before the notice, so an unresponsive client cannot hold up its
                                // own disconnect for long.
                                RpcContext.CallerSide.SendTimeout = Constants.TimeSpanTenSeconds;
                                await currentPeer.PreDisconnectAsync(props).ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                if (IsDisposed == false)
                                {
                                    Log.Hub.TraceError(new TC(m_tcms, 599, nameof(DisconnectSequentiallyAsync), TraceFilePath), "RpcHubServer.DisconnectSequentiallyAsync - [HostId='{0}', ConnectionId='{1}'] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, e);
                                }
                            }
                            finally
                            {
                                Log.Hub.TraceInformation(new TC(m_tcms, 604, nameof(DisconnectSequentiallyAsync), TraceFilePath), "RpcHubServer.DisconnectSequentiallyAsync - [HostId='{0}', ConnectionId='{1}'] Disconnecting...", rpcHubConnection.HostId, rpcHubConnection.ConnectionId);
                                // Not caught inside the task, so an exception from DisconnectAsync
                                // shows up in the WhenAll at the end of the method.
                                await rpcHubConnection.Connection.DisconnectAsync(closeStatusDescription).ConfigureAwait(false);
                            }
                        }));
                        // This wait sets the stagger. For example, with three clients and 2 s the
                        // tasks start at 0, 2 and 4 s, and the loop ends at about 6 s.
                        await Task.Delay(staggerInterval).ConfigureAwait(false);
                        // Null means the disconnect task was started. It does not mean the
                        // disconnect succeeded.
                        results.TryAdd(rpcHubConnection, null);
                    }
                    catch (Exception e)
                    {
                        // Records only failures in starting the task or in the delay. Failures
                        // inside the task are handled inside it.
                        results.TryAdd(rpcHubConnection, e);
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 621, nameof(DisconnectSequentiallyAsync), TraceFilePath), "RpcHubServer.DisconnectSequentiallyAsync - [HostId='{0}', ConnectionId='{1}'] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, e);
                        }
                    }
                }
                // Waits for every notice and disconnect to finish before the results are returned.
                await Task.WhenAll(tasks).ConfigureAwait(false);
                return results;
            }
        }

        /// <summary>
        /// These four properties read and write the inspectors of m_rpcServer directly, so they
        /// need the server to exist.
        /// </summary>
        public IRpcRequestOutInspector ServerRequestOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer.RequestOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcServer.RequestOutInspector = value; }
        public IRpcRequestInInspector ServerRequestInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer.RequestInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcServer.RequestInInspector = value; }
        public IRpcReplyOutInspector ServerReplyOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer.ReplyOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcServer.ReplyOutInspector = value; }
        public IRpcReplyInInspector ServerReplyInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer.ReplyInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcServer.ReplyInInspector = value; }

        /// <summary>
        /// The combined getter returns the inspector only when the server and the client hold the
        /// same reference, and null otherwise. For example, server A with client B gives null, and
        /// A with A gives A. The setter assigns both sides.
        /// </summary>
        public override IRpcRequestOutInspector RequestOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (ServerRequestOutInspector != ClientRequestOutInspector) ? null : ServerRequestOutInspector;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ServerRequestOutInspector = ClientRequestOutInspector = value;
        }

        public override IRpcRequestInInspector RequestInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (ServerRequestInInspector != ClientRequestInInspector) ? null : ServerRequestInInspector;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ServerRequestInInspector = ClientRequestInInspector = value;
        }

        public override IRpcReplyOutInspector ReplyOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (ServerReplyOutInspector != ClientReplyOutInspector) ? null : ServerReplyOutInspector;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ServerReplyOutInspector = ClientReplyOutInspector = value;
        }

        public override IRpcReplyInInspector ReplyInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (ServerReplyInInspector != ClientReplyInInspector) ? null : ServerReplyInInspector;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ServerReplyInInspector = ClientReplyInInspector = value;
        }

        /// <summary>
        /// Looks in the server's connections first, then in the client's if a client exists.
        /// Returns the default value (null) when neither has the id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByConnectionId<TContract>(String connectionId) where TContract : class
        {
            if (m_rpcServer.m_connections.TryGetValue(connectionId, out var connection)
              || (m_rpcClient != null && m_rpcClient.m_connections.TryGetValue(connectionId, out connection)))
            {
                // Returns the default channel for TContract, with no service id.
                return connection.GetChannel<TContract>();
            }
            return default(TContract);
        }

        /// <summary>
        /// Same lookup as above, but the channel is chosen by service id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByConnectionId<TContract>(String serviceId, String connectionId) where TContract : class
        {
            if (m_rpcServer.m_connections.TryGetValue(connectionId, out var connection)
              || (m_rpcClient != null && m_rpcClient.m_connections.TryGetValue(connectionId, out connection)))
            {
                return connection.GetChannel<TContract>(serviceId);
            }
            return default(TContract);
        }

        /// <summary>
        /// Besides the channel, returns the RpcHubConnection kept in the connection's Tag, which
        /// RpcServer_ServerConnectingAsync sets for server-side connections.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByConnectionId<TContract>(String connectionId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_rpcServer.m_connections.TryGetValue(connectionId, out var connection)
              || (m_rpcClient != null && m_rpcClient.m_connections.TryGetValue(connectionId, out connection)))
            {
                rpcHubConnection = (RpcHubConnection)connection.Tag;
                return connection.GetChannel<TContract>();
            }
            // Both outputs are null when the id is unknown.
            rpcHubConnection = null;
            return default(TContract);
        }

        /// <summary>
        /// Combines the service-id channel lookup with the RpcHubConnection output.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByConnectionId<TContract>(String serviceId, String connectionId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_rpcServer.m_connections.TryGetValue(connectionId, out var connection)
              || (m_rpcClient != null && m_rpcClient.m_connections.TryGetValue(connectionId, out connection)))
            {
                rpcHubConnection = (RpcHubConnection)connection.Tag;
                return connection.GetChannel<TContract>(serviceId);
            }
            rpcHubConnection = null;
            return default(TContract);
        }

        /// <summary>
        /// Same two-step lookup, server first then client, but returns only the Tag as an
        /// RpcHubConnection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcHubConnection TryGetConnectionById(String connectionId)
        {
            if (m_rpcServer.m_connections.TryGetValue(connectionId, out var connection)
              || (m_rpcClient != null && m_rpcClient.m_connections.TryGetValue(connectionId, out connection)))
            {
                return (RpcHubConnection)connection.Tag;
            }
            return null;
        }

        #endregion Public

        #region Protected

        /// <summary>
        /// RpcHubServer - RpcServer
        /// </summary>
        protected RpcServer RpcServer { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer; }

        /// <summary>
        /// RpcHubServer - WebSocketListener
        /// </summary>
        protected IWebSocketListener WebSocketListener { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcServer.WebSocketListener; }

        /// <summary>
        /// RpcHubServer.OnServerAcceptConnectionAsync
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        protected virtual async Task OnServerAcceptConnectionAsync(RpcHubServerAcceptConnectionEventArgs eventArgs)
        {
            // Handlers that mark the args accepted decide the handshake result. A handler
            // exception is only logged, and the args keep whatever state the handlers had set.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 912, nameof(OnServerAcceptConnectionAsync), TraceFilePath), "RpcHubServer.OnServerAcceptConnectionAsync"))
            {
                // The delegate is copied to a local, so an unsubscribe between the null check and
                // the invoke cannot leave a null call.
                var handler = ServerAcceptConnectionAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 926, nameof(OnServerAcceptConnectionAsync), TraceFilePath), "RpcHubServer.OnServerAcceptConnectionAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RpcHubServer.OnServerConnectingAsync
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        protected virtual async Task OnServerConnectingAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            // Called after registration. A failing handler is logged but does not undo the
            // registration.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 948, nameof(OnServerConnectingAsync), TraceFilePath), "RpcHubServer.OnServerConnectingAsync"))
            {
                var handler = ServerConnectingAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 962, nameof(OnServerConnectingAsync), TraceFilePath), "RpcHubServer.OnServerConnectingAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RpcHubServer.OnServerConnectedAsync
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        protected virtual async Task OnServerConnectedAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            // Logs the connection list before raising ServerConnectedAsync. The new connection is
            // marked "*[" so it stands out among the others.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 983, nameof(OnServerConnectedAsync), TraceFilePath), "RpcHubServer.OnServerConnectedAsync"))
            {
                // At up to 100 connections every entry is listed. Above that, only the new
                // connection is shown, to keep the trace short.
                if (m_connections.Length <= 100)
                    Log.Hub.TraceVerbose(new TC(m_tcms, 987, nameof(OnServerConnectedAsync), TraceFilePath)
                                                , "RpcHubServer.OnServerConnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}"
                                                , m_connections.Length
                                                , (m_connections.Length > 0 ? "\n{\n  " + string.Join(",\n  ", m_connections.Select(c => ((eventArgs.Connection == c) ? "*[" : " [") + c + "]")) + "\n}" : "{ }")
                                                , eventArgs.ConnectionsRevision);
                else
                    Log.Hub.TraceVerbose(new TC(m_tcms, 994, nameof(OnServerConnectedAsync), TraceFilePath)
                                                , "RpcHubServer.OnServerConnectedAsync - {0} Connection(s): \n{{\n  *[{1}]\n   . . .\n}} ConnectionsRevision={2}"
                                                , m_connections.Length
                                                , eventArgs.Connection
                                                , eventArgs.ConnectionsRevision);
                // Handler errors are logged and dropped, so RpcServer_ServerConnectedAsync goes on
                // to the gateway work.
                var handler = ServerConnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 1012, nameof(OnServerConnectedAsync), TraceFilePath), "RpcHubServer.OnServerConnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RpcHubServer.OnServerDisconnectedAsync
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        protected virtual async Task OnServerDisconnectedAsync(RpcHubServerDisconnectedEventArgs eventArgs)
        {
            // Logs the remaining connections from the base Connections dictionary, not from
            // m_connections, then raises ServerDisconnectedAsync.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1029, nameof(OnServerDisconnectedAsync), TraceFilePath), "RpcHubServer.OnServerDisconnectedAsync - [{0}]", eventArgs.Connection))
            {
                // Uses the same 100-entry limit as the connected log. Above it, only the count is
                // written.
                if (Connections.Count <= 100)
                    Log.Hub.TraceVerbose(new TC(m_tcms, 1033, nameof(OnServerDisconnectedAsync), TraceFilePath)
                                                    , "RpcHubServer.OnServerDisconnectedAsync - {0} Connection(s): {1}"
                                                    , Connections.Count
                                                    , (Connections.Count > 0 ? "\n{\n   " + string.Join(",\n   ", Connections.Select(c => "[" + c.Value + "]")) + "\n}" : "{ }"));
                else
                    Log.Hub.TraceVerbose(new TC(m_tcms, 1039, nameof(OnServerDisconnectedAsync), TraceFilePath)
                                                    , "RpcHubServer.OnServerDisconnectedAsync - {0} Connection(s): {{ . . . }}"
                                                    , Connections.Count);
                var handler = ServerDisconnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 1054, nameof(OnServerDisconnectedAsync), TraceFilePath), "RpcHubServer.OnServerDisconnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RpcHubServer.OnServerPropertiesReceivedAsync
        /// </summary>
        /// <param name="from"></param>
        /// <param name="properties"></param>
        /// <param name="scenario">Indicates whether the <paramref name="properties"/> are being sent to a Single target Hub or are being Multicast to all Peers (as in GroupExchangeProperties).</param>
        /// <returns></returns>
        protected virtual async Task<DynamicProperties> OnServerPropertiesReceivedAsync(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            // Unlike the other raisers, this one has no catch, so a handler exception faults the
            // returned task. ExchangePropertiesAsync and MulticastPropertiesAsync then pass that
            // failure on to the remote caller.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1075, nameof(OnServerPropertiesReceivedAsync), TraceFilePath), "RpcHubServer.OnServerPropertiesReceivedAsync"))
            {
                var handler = ServerPropertiesReceivedAsync;
                if (handler != null)
                {
                    RpcHubServerPropertiesReceivedEventArgs eventArgs = new RpcHubServerPropertiesReceivedEventArgs(from, properties, scenario, false);
                    await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    // Returns whatever Response the handlers set on the args, which may be null.
                    return eventArgs.Response;
                }
                // With no handler attached, the caller gets null as its response.
                return null;
            }
        }

        /// <summary>
        /// RpcHubServer.OnPropertiesReceivedOneWay
        /// </summary>
        /// <param name="from"></param>
        /// <param name="properties"></param>
        /// <param name="scenario">Indicates whether the <paramref name="properties"/> are being sent to a Single target Hub or are being Multicast to all Peers (as in GroupExchangeProperties).</param>
        protected virtual void OnPropertiesReceivedOneWay(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            // The one-way counterpart of the method above. It raises the same event without
            // waiting for it.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1099, nameof(OnPropertiesReceivedOneWay), TraceFilePath), "RpcHubServer.OnPropertiesReceivedOneWay"))
            {
                var handler = ServerPropertiesReceivedAsync;
                if (handler != null)
                {
                    var eventArgs = new RpcHubServerPropertiesReceivedEventArgs(from, properties, scenario, false);
                    // The task is started but never observed, so the one-way call returns at once
                    // and handler exceptions do not reach the sender.
                    Task.Run(() => handler.InvokeAsync(eventArgs));
                }
            }
        }

        /// <summary>
        /// RpcHubServer.OnQueryServerListAsync
        /// </summary>
        /// <returns></returns>
        protected virtual async Task OnQueryServersListAsync(RpcHubQueryServersListEventArgs eventArgs)
        {
            // Handler errors are logged and dropped. The args keep any ServersList and revision a
            // handler set before failing, and CheckConnectionAsync reads them.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1118, nameof(OnQueryServersListAsync), TraceFilePath), "RpcHubServer.OnQueryServersListAsync"))
            {
                try
                {
                    var handler = QueryServersListAsync;
                    if (handler != null)
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 1133, nameof(OnQueryServersListAsync), TraceFilePath), "RpcHubServer.OnQueryServersListAsync - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// RpcHubServer - RpcOwner
        /// </summary>
        protected override RpcClient Owner { get => m_rpcServer; }

        /// <summary>
        /// Delegates to the inner server, using the underlying RpcConnection of the hub connection.
        /// </summary>
        protected override object ConvertExceptionToResult(RpcHubConnection rpcHubConnection, Exception exception)
        {
            return m_rpcServer.InternalConvertExceptionToResult(rpcHubConnection.Connection, exception);
        }

        /// <summary>
        /// The reverse mapping, also handled by the inner server for the underlying connection.
        /// </summary>
        protected override Exception ConvertResultToException(RpcHubConnection rpcHubConnection, IRpcRequestInfo requestInfo, object result)
        {
            return m_rpcServer.InternalConvertResultToException(rpcHubConnection.Connection, requestInfo, result);
        }

        /// <summary>
        /// RpcHubServer.InternalStopAsync
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        protected override async Task InternalStopAsync(TimeSpan timeout)
        {
            // Shuts down in order: the listening server, then the inter-gateway, then the base
            // client. Errors are collected along the way and thrown together at the end.
            using (Log.RpcDebug.TraceEntryExit(new TC(m_tcms, 2020, nameof(InternalStopAsync), TraceFilePath), "RpcHubServer.InternalStopAsync"))
            {
                // Created before the first await, so time spent stopping the server and the
                // inter-gateway reduces what is passed to the base stop. MinTimeLeft is set to one
                // second.
                var timeoutTracker = new TimeoutTracker(timeout) { MinTimeLeft = Constants.TimeSpanOneSecond };
                // Allocated only when the first error occurs.
                List<Exception> exceptions = null;
                if (m_rpcServer != null)
                {
                    // The exchange gives the server instance to one caller only and leaves the
                    // field null for everyone else.
                    RpcServer rpcServer = Interlocked.Exchange(ref m_rpcServer, null);
                    if (rpcServer != null)
                    {
                        try
                        {
                            // Stop and dispose are each attempted on their own, so a failed stop
                            // still leads to a dispose.
                            await rpcServer.StopAsync().ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            (exceptions ??= new List<Exception>()).Add(e);
                        }
                        try
                        {
                            await rpcServer.DisposeAsync().ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            (exceptions ??= new List<Exception>()).Add(e);
                        }
                    }
                }
                // Stopped after the listener. Clearing the field afterwards makes IsGatewayServer
                // false.
                if (m_interGateway != null)
                {
                    try
                    {
                        await m_interGateway.StopAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        (exceptions ??= new List<Exception>()).Add(e);
                    }
                    try
                    {
                        await m_interGateway.DisposeAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        (exceptions ??= new List<Exception>()).Add(e);
                    }
                    m_interGateway = null;
                }
                try
                {
                    // The base stop always runs, even when the steps above failed, and receives
                    // the time still left on the tracker.
                    await base.InternalStopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false);
                }
                catch (AggregateException e)
                {
                    // With no earlier errors, the AggregateException is rethrown unchanged.
                    if (exceptions == null)
                    {
                        throw;
                    }
                    // Otherwise its inner exceptions are merged into the collected list, so the
                    // final throw is not nested one level deeper.
                    exceptions.AddRange(e.InnerExceptions);
                }
                catch (Exception e)
                {
                    (exceptions ??= new List<Exception>()).Add(e);
                }
                if (exceptions != null)
                {
                    // A single error is thrown as it is, and several are wrapped together. For
                    // example, failed server and base stops give one AggregateException holding
                    // two exceptions.
                    throw exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
                }
            }
        }

        /// <summary>
        /// Gives the end-user the ability to return custom implementations of IWebSocketListener.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="prefixes"></param>
        /// <returns></returns>
        protected virtual Task<IWebSocketListener> CreateSocketListenerAsync(RpcServer handler, string[] prefixes)
        {
            // The default uses the RpcServer base listener through BaseCreateSocketListenerAsync.
            // This avoids InternalRpcServer's override, which calls back into this method. A
            // subclass can override this to supply its own IWebSocketListener.
            return m_rpcServer.BaseCreateSocketListenerAsync(handler, prefixes);
        }

        #endregion Protected

        #region Internal

        /// <summary>
        /// Picks the server type from m_interGateway. StartServerAsync sets that field before
        /// calling this in gateway mode.
        /// </summary>
        internal virtual InternalRpcServer CreateInternalRpcServer()
        {
            return m_interGateway == null
              ? new InternalRpcServer(this, m_rpcOptions)
              : new GatewayRpcServer(this, m_rpcOptions);
        }

        /// <summary>
        /// RpcHubServer.OnRpcRoundtrip
        /// </summary>
        /// <param name="rpcHubRoundtripArgs"></param>
        /// <param name="localElapsed"></param>
        /// <param name="remoteElapsed"></param>
        /// <param name="sendLatency"></param>
        /// <param name="networkLatency"></param>
        /// <param name="dispatchLatency"></param>
        /// <param name="totalLatency"></param>
        internal protected override void OnRpcRoundtrip(IRpcHubRoundtripArgs rpcHubRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
        {
            // Logs the round-trip timings of one call in milliseconds with two decimals, tagged
            // with the connection id and host id.
            var traceContext = new TC(m_tcms, 1186, nameof(OnRpcRoundtrip), TraceFilePath);
            traceContext.Add(nameof(rpcHubRoundtripArgs.Connection.ConnectionId), rpcHubRoundtripArgs.Connection.ConnectionId);
            Log.Rpc.TraceInformation(traceContext
                                   , "RpcHubServer.OnRpcRoundtrip - [MessageId='{0}', ServiceId='{1}', OperationId='{2}', Local={3:0.00}, Remote={4:0.00}, SL={5:0.00}, NL={6:0.00}, DL={7:0.00}, TL={8:0.00}, HostId='{9}']",
                                     rpcHubRoundtripArgs.RequestInfo.MessageId,
                                     rpcHubRoundtripArgs.RequestInfo.ServiceId,
                                     rpcHubRoundtripArgs.RequestInfo.OperationId,
                                     localElapsed.TotalMilliseconds,
                                     remoteElapsed.TotalMilliseconds,
                                     sendLatency.TotalMilliseconds,
                                     networkLatency.TotalMilliseconds,
                                     dispatchLatency.TotalMilliseconds,
                                     totalLatency.TotalMilliseconds,
                                     rpcHubRoundtripArgs.Connection.HostId);
        }

        /// <summary>
        /// No-op hook. CheckConnectionAsync awaits it with the reply, so a subclass can fill in
        /// extra reply fields.
        /// </summary>
        internal virtual Task HandleCheckConnectionAsync(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionRequest request, RpcHubCheckConnectionReply reply)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Notifies the Gateway client that a forward to <paramref name="destinationId"/> could not find its target.
        /// </summary>
        /// <param name="rpcHubConnection"></param>
        /// <param name="destinationId"></param>
        internal virtual void HandleForwardTargetNotFound(RpcHubConnection rpcHubConnection, string destinationId)
        {
            // Tells the gateway client on this connection that its forward to destinationId had no
            // target. A send failure is only logged.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2287, nameof(HandleForwardTargetNotFound), TraceFilePath), "RpcHubServer.HandleForwardTargetNotFound - For: [{0}]", rpcHubConnection))
            {
                try
                {
                    rpcHubConnection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).ForwardFailedOneWay(new RpcGatewayForwardFailedRequest() { ConnectionId = destinationId });
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2301, nameof(HandleForwardTargetNotFound), TraceFilePath), "RpcHubServer.HandleForwardTargetNotFound - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Fails the virtual connection on <paramref name="rpcOwner"/> because the Gateway could no longer forward to its target Client.
        /// </summary>
        /// <param name="rpcOwner"></param>
        /// <param name="gatewayHubConnection"></param>
        /// <param name="request"></param>
        internal void GatewayForwardFailed(RpcServer rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayForwardFailedRequest request)
        {
            // Fails the virtual connection named in the request. The exception factory also
            // accepts a null connection and falls back to the raw connection id in its message.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2321, nameof(GatewayForwardFailed), TraceFilePath), "RpcHubServer.GatewayForwardFailed - From: [{0}]", gatewayHubConnection))
            {
                try
                {
                    FailVirtualConnection(rpcOwner, request.ConnectionId, (rpcHubConnection) => new RpcGatewayForwardTargetNotFoundException(string.Format(CultureInfo.CurrentCulture, "Gateway [HostId=\"{0}\", ConnectionId=\"{1}\"] is no longer connected to the requested target Client for: [{2}]", gatewayHubConnection.HostId, gatewayHubConnection.ConnectionId, rpcHubConnection != null ? rpcHubConnection.ToShortString() : "ConnectionId=\"" + request.ConnectionId + "\"")));
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2336, nameof(GatewayForwardFailed), TraceFilePath), "RpcHubServer.GatewayForwardFailed - From: [{0}]. Error: {1}", gatewayHubConnection, e);
                    }
                }
            }
        }

        /// <summary>
        /// Two steps when a new inter-gateway peer appears. First, every gateway client is told
        /// about the peer. Second, the peer is told about every gateway client, with filtered
        /// properties.
        /// </summary>
        internal void MulticastAddedVirtualServerToAllGatewayClients(RpcHubConnection newInterGatewayConnection)
        {
            // Returns before the try, so when virtuals are disabled the deferred call-balancing
            // registration in finally is skipped as well.
            if (m_interGateway.m_virtualsEnabled == false)
            {
                return;
            }
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2351, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Added: [{0}]", newInterGatewayConnection))
            {
                // Read once. The array is replaced, never changed in place, so this local keeps
                // one consistent set.
                var allMyClients = m_connections; // Thread-safe, create once
                try
                {
                    Int64 connectionsRevision;
                    // Only the emptiness check and the revision read happen under ThisLock. The
                    // sends happen outside it.
                    lock (ThisLock)
                    {
                        // A return from here still runs the finally, so the new peer is still
                        // added to call balancing.
                        if (allMyClients.Length == 0)
                        {
                            return;
                        }
                        connectionsRevision = m_connectionsRevision;
                    }
                    // A single-entry notification describing the new peer, stamped with the
                    // current connections revision.
                    var serverAddedGatewayNotification = new RpcGatewayClientUpdateConnectionsRequest()
                    {
                        Revision = connectionsRevision,
                        Added = new RpcInterGatewayVirtualConnectionInfo[1] { new RpcInterGatewayVirtualConnectionInfo(newInterGatewayConnection.HostId, newInterGatewayConnection.ConnectionId, newInterGatewayConnection.RpcHubVersion.ToString(), newInterGatewayConnection.ConnectSequence, newInterGatewayConnection.ConnectTime) },
                    };
                    // Only gateway clients get the notification. A failure for one client is
                    // logged and the loop continues.
                    foreach (var currentPeer in allMyClients)
                    {
                        if (currentPeer.IsGatewayClient)
                        {
                            Log.Hub.TraceVerbose(new TC(m_tcms, 2380, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating gateway client: [{0}] with Added: [{1}], ConnectionsRevision={2}", currentPeer, newInterGatewayConnection, connectionsRevision);
                            try
                            {
                                currentPeer.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).UpdateConnectionsOneWay(serverAddedGatewayNotification);
                            }
                            catch (Exception e)
                            {
                                if (IsDisposed == false)
                                {
                                    Log.Hub.TraceError(new TC(m_tcms, 2394, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Error: {0}", e);
                                }
                            }
                        }
                    }
                    // A second pass collects the gateway clients, which the new peer must learn
                    // about.
                    var allMyGatewayClients = allMyClients.Where(c => c.IsGatewayClient).EnumerableToVector();
                    if (allMyGatewayClients.Length == 0)
                    {
                        return;
                    }
                    // A null filter means no connection properties are sent.
                    var connectionPropertiesPropagationFilter = m_interGateway.Options.ConnectionPropertiesPropagationFilter;
                    // One entry per gateway client, in the same order as allMyGatewayClients.
                    var virtualConnections = new RpcInterGatewayVirtualConnectionInfo[allMyGatewayClients.Length];
                    for (int i = 0; i < allMyGatewayClients.Length; i++)
                    {
                        var rpcHubConnection = allMyGatewayClients[i];
                        var info = new RpcInterGatewayVirtualConnectionInfo(rpcHubConnection.HostId, rpcHubConnection.ConnectionId, rpcHubConnection.RpcHubVersion.ToString(), rpcHubConnection.ConnectSequence, rpcHubConnection.ConnectTime);
                        virtualConnections[i] = info;
                        if (connectionPropertiesPropagationFilter == null)
                        {
                            continue;
                        }
                        if (rpcHubConnection.HasProperties == false)
                        {
                            continue;
                        }
                        try
                        {
                            // Keys starting with '*' are never sent. Of the rest, only entries the
                            // filter accepts are kept.
                            info.ConnectionProperties = rpcHubConnection.Properties.Where(property => (property.Key[0] != '*') && connectionPropertiesPropagationFilter(property)).EnumerableToVector();
                            // An empty result is stored as null, so the peer receives no empty
                            // property array.
                            if (info.ConnectionProperties.Length == 0)
                            {
                                info.ConnectionProperties = null;
                            }
                        }
                        catch (Exception e)
                        {
                            // A filter exception leaves this entry with no properties. The other
                            // entries are still built.
                            Log.Hub.TraceError(new TC(m_tcms, 2436, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - ConnectionPropertiesPropagationFilter failed. Error: {0}", e);
                        }
                    }
                    var serverAddedNotification = new RpcInterGatewayUpdateConnectionsRequest()
                    {
                        Revision = connectionsRevision,
                        Added = virtualConnections,
                    };
                    if (allMyGatewayClients.Length <= 100)
                        Log.Hub.TraceVerbose(new TC(m_tcms, 2450, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating peer: [{0}] with Added: {1} Connection(s): {2},\nConnectionsRevision={3}"
                                                                                                                                        , newInterGatewayConnection, allMyGatewayClients.Length, "\n{\n   " + string.Join(",\n   ", allMyGatewayClients.Select(c => ("[" + c + "]"))) + "\n}", connectionsRevision);
                    else
                        Log.Hub.TraceVerbose(new TC(m_tcms, 2458, nameof(MulticastAddedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating peer: [{0}] with Added: {1} Connection(s), ConnectionsRevision={2}"
                                                                                                                                        , newInterGatewayConnection, allMyGatewayClients.Length, connectionsRevision);
                    // One one-way call on the inter-gateway channel carries the full list of
                    // gateway clients.
                    newInterGatewayConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).UpdateConnectionsOneWay(serverAddedNotification);
                }
                finally
                {
                    // Runs on every path after the virtuals check. The peer joins call balancing
                    // one second later, and only if the server is still a GatewayRpcServer at that
                    // time.
                    if (m_interGateway != null)
                    {
                        StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(Constants.TimeSpanOneSecond, _ =>
                        {
                            if (m_rpcServer is GatewayRpcServer gatewayServer)
                            {
                                gatewayServer.AddCallBalancingConnetion(newInterGatewayConnection.Connection);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The removal counterpart. It takes the peer out of call balancing, drops the virtual
        /// connections routed through it, and tells each gateway client the peer is gone.
        /// </summary>
        internal void MulticastRemovedVirtualServerToAllGatewayClients(RpcHubConnection removedInterGatewayConnection)
        {
            // As in the add method, disabled virtuals skip everything, including the
            // call-balancing removal.
            if (m_interGateway.m_virtualsEnabled == false)
            {
                return;
            }
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2487, nameof(MulticastRemovedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Removed: [{0}]", removedInterGatewayConnection))
            {
                // Removal from call balancing happens before the empty-client check, so it also
                // happens when there are no clients.
                if (m_interGateway != null && m_rpcServer is GatewayRpcServer gatewayServer)
                {
                    gatewayServer.RemoveCallBalancingConnetion(removedInterGatewayConnection.Connection);
                }
                var allMyClients = m_connections; // Thread-safe, create once
                {
                    Int64 connectionsRevision;
                    // Under ThisLock, the revision read, the selection of affected connections and
                    // the local update all see one revision.
                    lock (ThisLock)
                    {
                        if (allMyClients.Length == 0)
                        {
                            return;
                        }
                        connectionsRevision = m_connectionsRevision;
                        // Selects our connections whose Gateway is the removed peer's connection,
                        // compared by reference. These are the virtual connections carried by that
                        // peer.
                        var connectionsWithGatewayRemoveNotification = allMyClients
                            .Where(c => ReferenceEquals(c.Connection.Gateway, removedInterGatewayConnection.Connection))
                            .EnumerableToVector();
                        if (connectionsWithGatewayRemoveNotification.Length != 0)
                        {
                            var virtualConnections = new RpcInterGatewayVirtualConnectionInfo[connectionsWithGatewayRemoveNotification.Length];
                            for (int i = 0; i < connectionsWithGatewayRemoveNotification.Length; i++)
                            {
                                var rpcHubConnection = connectionsWithGatewayRemoveNotification[i];
                                virtualConnections[i] = new RpcInterGatewayVirtualConnectionInfo(rpcHubConnection.HostId, rpcHubConnection.ConnectionId, rpcHubConnection.RpcHubVersion.ToString(), rpcHubConnection.ConnectSequence, rpcHubConnection.ConnectTime);
                            }
                            var clientsRemoveNotification = new RpcGatewayClientUpdateConnectionsRequest()
                            {
                                Revision = connectionsRevision,
                                Removed = virtualConnections,
                            };
                            if (connectionsWithGatewayRemoveNotification.Length <= 100)
                                Log.Hub.TraceVerbose(new TC(m_tcms, 2529, nameof(MulticastRemovedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating self: [{0}] with Removed: {1} Connection(s): {2},\nConnectionsRevision={3}"
                                                                                                                                                , this, connectionsWithGatewayRemoveNotification.Length, "\n{\n   " + string.Join(",\n   ", connectionsWithGatewayRemoveNotification.Select(c => ("[" + c + "]"))) + "\n}", connectionsRevision);
                            else
                                Log.Hub.TraceVerbose(new TC(m_tcms, 2537, nameof(MulticastRemovedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating self: [{0}] with Removed: {1} Connection(s), ConnectionsRevision={2}"
                                                                                                                                                , this, connectionsWithGatewayRemoveNotification.Length, connectionsRevision);
                            // Applies the removal to our own server's virtual connections. This is
                            // the self-update named in the trace above.
                            UpdateVirtualConnections(m_rpcServer, false, removedInterGatewayConnection, clientsRemoveNotification);
                        }
                    }

                    // A single-entry notification naming the removed peer, sent to each gateway
                    // client outside the lock.
                    var serverRemovedNotification = new RpcGatewayClientUpdateConnectionsRequest()
                    {
                        Revision = connectionsRevision,
                        Removed = new RpcInterGatewayVirtualConnectionInfo[1] { new RpcInterGatewayVirtualConnectionInfo(removedInterGatewayConnection.HostId, removedInterGatewayConnection.ConnectionId, removedInterGatewayConnection.RpcHubVersion.ToString(), removedInterGatewayConnection.ConnectSequence, removedInterGatewayConnection.ConnectTime) },
                    };
                    // Per-client send failures are logged and the loop continues.
                    foreach (var currentPeer in allMyClients)
                    {
                        if (currentPeer.IsGatewayClient)
                        {
                            Log.Hub.TraceVerbose(new TC(m_tcms, 2557, nameof(MulticastRemovedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating gateway client: [{0}] with Removed: [{1}], ConnectionsRevision={2}", currentPeer, removedInterGatewayConnection, connectionsRevision);
                            try
                            {
                                currentPeer.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).UpdateConnectionsOneWay(serverRemovedNotification);
                            }
                            catch (Exception e)
                            {
                                if (IsDisposed == false)
                                {
                                    Log.Hub.TraceError(new TC(m_tcms, 2571, nameof(MulticastRemovedVirtualServerToAllGatewayClients), TraceFilePath), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Error: {0}", e);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// We are the Gateway receiving notification that a Server attempted a dispatch but it failed because the Target Client wasn't connected / no longer connected to this server.
        /// </summary>
        /// <param name="interGatewayConnection"></param>
        /// <param name="connectionId">The connection id of the peer that the dispatch was destined for</param>
        internal void OnServerDispatchFailed(RpcHubConnection interGatewayConnection, string connectionId)
        {
            // Looks up the target connection on our own server. If it is found, that connection is
            // told that dispatch from the inter-gateway connection failed. If not, only a warning
            // is written.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2582, nameof(OnServerDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - From: [{0}]", interGatewayConnection))
            {
                try
                {
                    if (m_rpcServer.m_connections.TryGetValue(connectionId, out var destinationPeer))
                    {
                        var destination = (RpcHubConnection)destinationPeer.Tag;
                        Log.Hub.TraceWarning(new TC(m_tcms, 2590, nameof(OnServerDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - To: [{0}]", destination);
                        // The failed id sent to the destination is the inter-gateway connection's
                        // id, not connectionId.
                        destinationPeer.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).DispatchFailedOneWay(new RpcGatewayDispatchFailedRequest() { ConnectionId = interGatewayConnection.ConnectionId });
                    }
                    else
                    {
                        Log.Hub.TraceWarning(new TC(m_tcms, 2599, nameof(OnServerDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - DestinationId '{0}' not found.", connectionId);
                    }
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2607, nameof(OnServerDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// We are the Gateway receiving a Client notification that a Server attempted a dispatch to the Client but it failed because the Client doesn't/no longer has the destined virtual connection.
        /// </summary>
        /// <param name="gatewayHubConnection">The Server connection that has tried dispatching to us</param>
        /// <param name="request">Describes the dispatch connection id that doesn't exist now</param>
        private void ClientDispatchFailed(RpcHubConnection gatewayHubConnection, RpcGatewayDispatchFailedRequest request)
        {
            // Called from RpcHubServerTarget.DispatchFailedOneWay. It hands the failed connection
            // id to the inter-gateway, which passes it on to the peers.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2616, nameof(ClientDispatchFailed), TraceFilePath), "RpcHubServer.ClientDispatchFailed - From: [{0}] ", gatewayHubConnection))
            {
                try
                {
                    m_interGateway.PropagateClientDispatchFailed(gatewayHubConnection, request.ConnectionId);
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2627, nameof(ClientDispatchFailed), TraceFilePath), "RpcHubServer.ClientDispatchFailed - From: [{0}]. Error: {1}", gatewayHubConnection, e);
                    }
                }
            }
        }

        /// <summary>
        /// We are the Gateway receiving notification from our peer that their Gateway attempted to dispatch to me with a connection id that doesn't exist here on the Client.
        /// </summary>
        /// <param name="interGatewayConnection">The peer InterGateway that attempted to dispatch to us, therefore, fail the destination virtual connection (it doesn't exist on us)</param>
        /// <param name="connectionId">The virtual connection id that does not exist on this Client</param>
        /// <returns></returns>
        internal void HandleClientDispatchFailed(RpcHubConnection interGatewayConnection, string connectionId)
        {
            // Fails our local virtual connection for connectionId. As with GatewayForwardFailed,
            // the message factory also handles a null connection.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 2636, nameof(HandleClientDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - From: [{0}]", interGatewayConnection))
            {
                try
                {
                    FailVirtualConnection(m_rpcServer, connectionId, (rpcHubConnection) => new RpcGatewayDispatchDestinationNotFoundException("Remote virtual connection for: [" + (rpcHubConnection != null ? rpcHubConnection.ToString() : ("ConnectionId=\"" + connectionId + "\"")) + "] does not exist on the Client"));
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2653, nameof(HandleClientDispatchFailed), TraceFilePath), "RpcHubServer.PropagateGatewayDispatchFailed - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if our number of Gateway connected Clients is far from the mesh-half average, if so, send an InterGatewayPath rebalance intent.
        /// </summary>
        /// <returns>True if the connections were rebalanced, or false if we don't need to rebalance, or must first declare rebalance intent.</returns>
        internal bool RebalanceGatewayClients()
        {
            // Works in two phases. First, under the rebalance interval, it finds groups where this
            // server holds more than its share of gateway clients and claims rebalance intent.
            // Then, ten seconds later, it re-checks each group and asks one client per group to
            // move.
            var sinceLastRebalance = m_interGateway.TimeElapsedSinceLastRebalance();
            // Called too soon after the last rebalance, it returns false without checking any
            // group.
            if (sinceLastRebalance < m_serverOptions.RebalanceInterval)
            {
                Log.Hub.TraceEntryExit(new TC(m_tcms, 2669, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Too early to rebalance [TimeElapsedSinceLastRebalance={0}, RebalanceInterval={1}]"
                                                                                                                   , sinceLastRebalance, m_serverOptions.RebalanceInterval);
                return false;
            }
            // Maps each group key to the lazy Where over the connections array read in that
            // iteration. The deferred phase counts from that same array, even if m_connections has
            // been replaced by then.
            var groups = new Dictionary<string, IEnumerable<RpcHubConnection>>();
            // Each value is a predicate over connections that decides group membership.
            foreach (var group in m_serverOptions.RebalanceGroups)
            {
                var groupConnections = m_connections.Where(group.Value);
                var gatewayCount = groupConnections.Count(c => c.IsGatewayClient);
                // A group with fewer than two gateway clients here is never rebalanced from this
                // server.
                if (gatewayCount < 2)
                {
                    continue; // Small optimization to reduce group.Key lookups on the m_interGateway InterGatewayPath on a thread
                }
                // Totals for the group across the mesh, as reported by the inter-gateway.
                var (totalGateways, totalClients) = m_interGateway.GetTotalGatewayClients(group.Key);
                var servers = m_interGateway.m_connections.Length;
                if (servers == 0)
                {
                    Log.Hub.TraceEntryExit(new TC(m_tcms, 2692, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] No peers to rebalance to", group.Key);
                    continue;
                }
                // With 2 peers, servers becomes 3.
                servers += 1; // Include us in the mesh members since we're an active Gateway also

                // Example: 10 mesh gateway clients over 3 servers gives half 3, remainder 1,
                // ceilingHalf 4. Holding 5 triggers a rebalance. Holding 4 also triggers one, but
                // only when totalClients is below 3. With 9 clients the remainder is 0, so only
                // more than 3 triggers.
                int half = System.Math.DivRem(totalGateways, servers, out var remainder);
                int ceilingHalf = remainder > 0 ? half + 1 : half;
                if (gatewayCount > ceilingHalf
                 || (remainder > 0 && gatewayCount == ceilingHalf && totalClients < half))
                {
                    // Intent is claimed only once per call, for the first group that needs it.
                    // Later groups are added without a second claim.
                    if (groups.Count == 0)
                    {
                        // Declare Rebalance intent so we don't have multiple servers rebalancing conflicting groups in the mesh at the same time
                        var rebalancingPeer = m_interGateway.AdvertiseRebalanceIntent();
                        // A non-null result names a peer that already claimed intent. This call
                        // then yields, returns false, and schedules nothing.
                        if (rebalancingPeer != null)
                        {
                            Log.Hub.TraceEntryExit(new TC(m_tcms, 2709, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Yield to peer '{0}'", rebalancingPeer);
                            return false;
                        }
                        Log.Hub.TraceInformation(new TC(m_tcms, 2713, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] Advertised rebalance intent. [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] need REBALANCE.", group.Key, totalGateways, servers, gatewayCount);
                    }
                    else
                    {
                        Log.Hub.TraceInformation(new TC(m_tcms, 2722, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] need REBALANCE.", group.Key, totalGateways, servers, gatewayCount);
                    }
                    // Only groups recorded here are re-checked in the deferred phase.
                    groups.Add(group.Key, groupConnections);
                }
                else
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms, 2734, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] rebalance not needed.", group.Key, totalGateways, servers, gatewayCount);
                }
            }
            // No group needs work, so nothing is scheduled.
            if (groups.Count == 0)
            {
                Log.Hub.TraceEntryExit(new TC(m_tcms, 2745, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Nothing to rebalance");
                return false;
            }
            // Yield 10sec before sending the rebalance message. This gives other servers (that might be ready to send) to declare their intention and go first
            StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(Constants.TimeSpanTenSeconds, _ =>
            {
                // Runs on the deferred scheduler ten seconds later. Errors are caught at two
                // levels, per group and for the whole callback, and are traced only while the hub
                // is not disposed.
                try
                {
                    // A local copy, because InternalStopAsync may clear m_interGateway during the
                    // ten-second wait. A null here ends the callback.
                    var localGateway = m_interGateway;
                    if (localGateway == null)
                    {
                        return;
                    }
                    // Checked again, because another peer may have claimed intent during the wait.
                    // The load summary below is logged either way.
                    var rebalancingPeer = localGateway.CanRebalance();
                    var summary = ThreadStaticStringBuilder.Acquire().AppendLine("RpcHubServer.RebalanceGatewayClients - Load summary: \n");
                    localGateway.GetLoadSummary(summary, out var totalPeers, out var totalConnectedClients, out var countsByGroup);
                    var summaryTraceContext = new TC(m_tcms, 2760, nameof(RebalanceGatewayClients), TraceFilePath);
                    // The "*Event" tag is added only when this server goes ahead with the
                    // rebalance. Per-group counts are always added.
                    summaryTraceContext.Add(tc => { if (rebalancingPeer == null) { tc.Add("*Event"); } foreach (var item in countsByGroup) { tc.Add(item.Key, item.Value.ToString(CultureInfo.InvariantCulture)); } });
                    summaryTraceContext.Add("EventName", "LoadSummary");
                    summaryTraceContext.Add("TotalPeers", totalPeers);
                    summaryTraceContext.Add("TotalClients", totalConnectedClients);
                    Log.Hub.TraceVerbose(summaryTraceContext, ThreadStaticStringBuilder.ReleaseToString(summary));
                    // The deferred phase yields in the same way phase one did.
                    if (rebalancingPeer != null)
                    {
                        Log.Hub.TraceEntryExit(new TC(m_tcms, 2782, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Yield to peer '{0}'", rebalancingPeer);
                        return;
                    }
                    foreach (var groupKV in groups)
                    {
                        try
                        {
                            // Counts against the group enumerable captured in phase one, over the
                            // connections array from that time.
                            var myGatewayCount = groupKV.Value.Count(c => c.IsGatewayClient);
                            if (myGatewayCount < 2)
                            {
                                continue;
                            }
                            // Mesh totals are read again, so the threshold below uses current
                            // values.
                            var (totalGateways, totalClients) = localGateway.GetTotalGatewayClients(groupKV.Key);
                            var servers = localGateway.m_connections.Length;
                            if (servers == 0)
                            {
                                Log.Hub.TraceEntryExit(new TC(m_tcms, 2802, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] No peers to rebalance to", groupKV.Key);
                                continue;
                            }
                            servers += 1; // Include us in the mesh members since we're an active Gateway also

                            int half = System.Math.DivRem(totalGateways, servers, out var remainder);
                            int ceilingHalf = remainder > 0 ? half + 1 : half;
                            // Same threshold as phase one. A group can drop out here if the totals
                            // have changed.
                            if (myGatewayCount > ceilingHalf
                             || (remainder > 0 && myGatewayCount == ceilingHalf && totalClients < half))
                            {
                                var leastLoadedServerKV = localGateway.GetLeastLoadedServer(groupKV.Key);
                                // Goes ahead only if the least loaded peer is strictly below our
                                // count. For example, 3 against our 5 proceeds, while 5 against 5
                                // aborts.
                                if (leastLoadedServerKV.Value < myGatewayCount)
                                {
                                    Log.Hub.TraceVerbose(new TC(m_tcms, 2818, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] LeastLoadedServer: [HostId='{1}', Load={2}], MyGatewayClients={3}", groupKV.Key, leastLoadedServerKV.Key, leastLoadedServerKV.Value, myGatewayCount);
                                    var rebalanceMessage = new RpcGatewayClientRebalanceRequest() { SuggestedServer = leastLoadedServerKV.Key };
                                    // Only the first gateway client in the group is asked to move
                                    // in each round. Later rounds can move more.
                                    var firstClient = groupKV.Value.First(c => c.IsGatewayClient);
                                    // The suggested peer must still be connected to the
                                    // inter-gateway under that host id. Otherwise the move is
                                    // dropped.
                                    if (localGateway.m_connectionsByHostId.TryGetValue(leastLoadedServerKV.Key, out var suggestedServerConnection))
                                    {
                                        // The options callback supplies the request properties
                                        // when it is set. Otherwise the client receives a single
                                        // "RequestUri" entry with the peer's request URI.
                                        if (m_serverOptions.GetRebalanceRequestProperties != null)
                                        {
                                            rebalanceMessage.Properties = (Dictionary<String, Object>)m_serverOptions.GetRebalanceRequestProperties(firstClient, suggestedServerConnection);
                                        }
                                        else
                                        {
                                            rebalanceMessage.Properties = new Dictionary<string, object>(StringComparer.Ordinal) { ["RequestUri"] = suggestedServerConnection.RequestUri.ToString() };
                                        }
                                        var sentTraceContext = new TC(m_tcms, 2843, nameof(RebalanceGatewayClients), TraceFilePath);
                                        sentTraceContext.Add("*Event");
                                        sentTraceContext.Add("EventName", "RebalanceSent");
                                        Log.Hub.TraceInformation(sentTraceContext, "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] SuggestedServer:'{1}', Properties: [{2}], Calling RebalanceOneWay on [{3}]", groupKV.Key, rebalanceMessage.SuggestedServer, (DynamicProperties)rebalanceMessage.Properties, firstClient);
                                        // One-way send. Whether the client actually moves is not
                                        // checked here.
                                        firstClient.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).RebalanceOneWay(rebalanceMessage);
                                    }
                                    else
                                    {
                                        Log.Hub.TraceVerbose(new TC(m_tcms, 2858, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] Abort rebalance because LeastLoadedServer: [HostId='{1}', Load={2}] is no longer connected", groupKV.Key, leastLoadedServerKV.Key, leastLoadedServerKV.Value);
                                    }
                                }
                                else
                                {
                                    Log.Hub.TraceVerbose(new TC(m_tcms, 2867, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] Abort rebalance because LeastLoadedServer: [HostId='{1}', Load={2}] is not less loaded than me (MyGatewayClients={3})", groupKV.Key, leastLoadedServerKV.Key, leastLoadedServerKV.Value, myGatewayCount);
                                }
                            }
                            else
                            {
                                Log.Hub.TraceVerbose(new TC(m_tcms, 2877, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] rebalance not needed.", groupKV.Key, totalGateways, servers, myGatewayCount);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one group is traced and the remaining groups are still
                            // processed.
                            if (!IsDisposed)
                            {
                                Log.Hub.TraceError(new TC(m_tcms, 2890, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Error processing group '{0}': {1}", groupKV.Key, e);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 2901, nameof(RebalanceGatewayClients), TraceFilePath), "RpcHubServer.RebalanceGatewayClients - Error: {0}", e);
                    }
                }
            });
            // True means the deferred phase was scheduled. It does not mean any client was moved.
            return true;
        }

        #endregion Internal

        #region Private

        /// <summary>
        /// Validates the handshake headers of an incoming connection and accepts or rejects it.
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task RpcServer_ServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs eventArgs)
        {
            // Handshake step. Checks the host id header, rejects hosts that were replaced too
            // recently, reads the gateway flag, sequence and connect time, logs the clock skew,
            // asks ServerAcceptConnectionAsync handlers for a decision, and leaves the hub args in
            // AcceptTag for the connecting step.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1260, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerAcceptConnectionAsync"))
            {
                var headers = eventArgs.Context.Request.Headers;
                // The host id is the registration key used by every later step, so a connection
                // without it is rejected with 417.
                var hostId = headers[HostIdHeaderKey];
                if (hostId == null)
                {
                    eventArgs.Reject(417, "Missing required http header: \"X-RpcHub-HostId\".");
                    return;
                }
                // Rejects a host whose existing connection was replaced less than
                // MinConnectionReplacedInterval ago. For example, with 30 s and a replacement 10 s
                // ago, the new attempt is refused.
                if (m_connectionsByHostId.TryGetValue(hostId, out var existingRpcHubConnection)
                 && existingRpcHubConnection.TryGetReplacedAt(out var replacedAt)
                 && DateTime.UtcNow - replacedAt < m_serverOptions.MinConnectionReplacedInterval)
                {
                    // An optional pause before the rejection is sent, applied only when the
                    // configured delay is positive.
                    if (m_serverOptions.ConnectionReplaceRejectDelay > TimeSpan.Zero)
                    {
                        await Task.Delay(m_serverOptions.ConnectionReplaceRejectDelay).ConfigureAwait(false);
                    }
                    eventArgs.Reject(417, "Connection with X-RpcHub-HostId: \"" + hostId + "\" was already replaced less than " + m_serverOptions.MinConnectionReplacedInterval.ToString() + " ago.");
                    return;
                }
                bool isGatewayClient;
                // The gateway-client header counts only on a gateway server. Its value is compared
                // with "True" ignoring case, so "true" also matches.
                if (m_interGateway != null)
                {
                    var gatewayClientHeader = headers[GatewayClientHeaderKey];
                    isGatewayClient = gatewayClientHeader != null && gatewayClientHeader.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    isGatewayClient = false;
                }
                // A missing or malformed header leaves connectSequence at 0.
                int.TryParse(headers[ConnectSequenceHeaderKey], out var connectSequence);
                var now = DateTime.UtcNow;
                DateTime connectTime;
                TimeSpan timeSkew;
                // The header is parsed as RFC 1123 ("R") and taken as UTC. If it cannot be parsed,
                // the connect time is "now" and the skew is zero, so no skew is logged.
                if (DateTimeOffset.TryParseExact(headers[ConnectTimeHeaderKey], "R", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsedConnectTime))
                {
                    connectTime = parsedConnectTime.UtcDateTime;
                    // Duration makes the skew absolute, so a client clock ahead or behind by the
                    // same amount is treated alike.
                    timeSkew = (now - connectTime).Duration();
                    // The thresholds are nested, so each skew is logged once, at the highest
                    // threshold it exceeds. Only the three highest levels go through the support
                    // object and carry the "*Event" tag.
                    if (timeSkew > m_serverOptions.m_timeSkewVerbose)
                    {
                        var connectTimeText = connectTime.ToString();
                        // The hh:mm:ss format shows no sign, so the text looks the same whichever
                        // clock is ahead.
                        var timeSkewText = (now - connectTime).ToString("hh\\:mm\\:ss");
                        if (timeSkew > m_serverOptions.m_timeSkewInformation)
                        {
                            if (timeSkew > m_serverOptions.m_timeSkewWarning)
                            {
                                if (timeSkew > m_serverOptions.m_timeSkewError)
                                {
                                    if (timeSkew > m_serverOptions.m_timeSkewFailure)
                                    {
                                        var traceContext = new TC(m_tcms, 1327, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath);
                                        traceContext.Add("*Event");
                                        traceContext.Add("EventName", "ClientServerTimeSync300");
                                        traceContext.Add("ClientHostId", hostId);
                                        traceContext.Add("ClientConnectTime", connectTimeText);
                                        traceContext.Add("TimeSkew", timeSkewText);
                                        m_rpcServer.m_support.TraceFailure(Log.Hub, traceContext, "WebSocket.ClientServerTimeSync300 : Client: '{0}' Time skew is: {1:hh\\:mm\\:ss}", hostId, timeSkew);
                                    }
                                    else
                                    {
                                        var traceContext = new TC(m_tcms, 1339, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath);
                                        traceContext.Add("*Event");
                                        traceContext.Add("EventName", "ClientServerTimeSync180");
                                        traceContext.Add("ClientHostId", hostId);
                                        traceContext.Add("ClientConnectTime", connectTimeText);
                                        traceContext.Add("TimeSkew", timeSkewText);
                                        m_rpcServer.m_support.TraceError(Log.Hub, traceContext, "WebSocket.ClientServerTimeSync180 : Client: '{0}' Time skew is: {1}", hostId, timeSkewText);
                                    }
                                }
                                else
                                {
                                    var traceContext = new TC(m_tcms, 1352, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath);
                                    traceContext.Add("*Event");
                                    traceContext.Add("EventName", "ClientServerTimeSync60");
                                    traceContext.Add("ClientHostId", hostId);
                                    traceContext.Add("ClientConnectTime", connectTimeText);
                                    traceContext.Add("TimeSkew", timeSkewText);
                                    m_rpcServer.m_support.TraceWarning(Log.Hub, traceContext, "WebSocket.ClientServerTimeSync60 : Client: '{0}' Time skew is: {1}", hostId, timeSkewText);
                                }
                            }
                            else
                            {
                                var traceContext = new TC(m_tcms, 1365, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath);
                                traceContext.Add("EventName", "ClientServerTimeSync30");
                                traceContext.Add("ClientHostId", hostId);
                                traceContext.Add("ClientConnectTime", connectTimeText);
                                traceContext.Add("TimeSkew", timeSkewText);
                                Log.Hub.TraceInformation(traceContext, "WebSocket.ClientServerTimeSync30 : Client: '{0}' Time skew is: {1}", hostId, timeSkewText);
                            }
                        }
                        else
                        {
                            var traceContext = new TC(m_tcms, 1377, nameof(RpcServer_ServerAcceptConnectionAsync), TraceFilePath);
                            traceContext.Add("EventName", "ClientServerTimeSync10");
                            traceContext.Add("ClientHostId", hostId);
                            traceContext.Add("ClientConnectTime", connectTimeText);
                            traceContext.Add("TimeSkew", timeSkewText);
                            Log.Hub.TraceVerbose(traceContext, "WebSocket.ClientServerTimeSync10 : Client: '{0}' Time skew is: {1}", hostId, timeSkewText);
                        }
                    }
                }
                else
                {
                    connectTime = now;
                    timeSkew = TimeSpan.Zero;
                }
                // A missing version header is read as "1.0".
                var rpcHubAcceptConnectionEventArgs = new RpcHubServerAcceptConnectionEventArgs(eventArgs, RpcHubClient.RpcHubVersionFromString(headers[RpcHubVersionHeaderKey] ?? "1.0"), hostId, eventArgs.Context.Request.Url, isGatewayClient, connectSequence, connectTime, timeSkew);
                // The handlers decide acceptance. Without any handler, IsAccepted keeps whatever
                // default the args start with.
                await OnServerAcceptConnectionAsync(rpcHubAcceptConnectionEventArgs).ConfigureAwait(false);
                // Only on acceptance does the client receive our version, host id and the
                // properties and data the handlers set.
                if (rpcHubAcceptConnectionEventArgs.IsAccepted)
                {
                    var acceptData = new RpcHubAcceptData()
                    {
                        RpcHubVersion = RpcHubClient.RpcHubVersion.ToString(),
                        HostId = m_hostId,
                        ConnectionProperties = (Dictionary<string, object>)rpcHubAcceptConnectionEventArgs.ClientConnectionProperties,
                        Properties = (Dictionary<string, object>)rpcHubAcceptConnectionEventArgs.AcceptProperties,
                        AppData = rpcHubAcceptConnectionEventArgs.AcceptData,
                    };
                    eventArgs.Accept(acceptData);
                }
                // Set even when the connection is rejected, because
                // RpcServer_ServerConnectingAsync reads the hub args back from AcceptTag.
                eventArgs.AcceptTag = rpcHubAcceptConnectionEventArgs;
            }
        }

        /// <summary>
        /// Registers the incoming connection by HostId, replacing an existing connection of the same host.
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task RpcServer_ServerConnectingAsync(RpcServerConnectedEventArgs eventArgs)
        {
            // Turns the accepted connection into an RpcHubConnection and registers it under its
            // host id, replacing any older connection for that host. Then it raises
            // ServerConnectingAsync.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1428, nameof(RpcServer_ServerConnectingAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectingAsync"))
            {
                try
                {
                    // Reads back the args stored by RpcServer_ServerAcceptConnectionAsync.
                    var acceptEventArgs = (RpcHubServerAcceptConnectionEventArgs)eventArgs.AcceptTag;
                    var rpcHubConnection = new RpcHubConnection(acceptEventArgs.RpcHubVersion, this, eventArgs.Connection, acceptEventArgs.HostId, acceptEventArgs.RequestUri, acceptEventArgs.ServerConnectionProperties, acceptEventArgs.ConnectSequence, acceptEventArgs.ConnectTime)
                    {
                        RemoteEndPointAddress = acceptEventArgs.Context.Request.RemoteEndPoint.Address.ToString()
                    };
                    Log.Hub.TraceInformation(new TC(m_tcms, 1453, nameof(RpcServer_ServerConnectingAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectingAsync - [{0}]", rpcHubConnection);
                    long connectionsRevision;
                    string replacedConnectionId;
                    // Locks the dictionary, so this step cannot interleave with the disconnect
                    // handler's or restart handler's changes to the map and the connections array.
                    lock (m_connectionsByHostId)
                    {
                        // A connection that closed during the handshake is refused here. The
                        // rethrow at the end of this method keeps InternalRpcServer from running
                        // the base connecting step.
                        if (eventArgs.Connection.IsClosedOrClosing)
                        {
                            throw new InvalidOperationException("The incoming connection has already closed. HostId=" + rpcHubConnection.HostId + ", ConnectionId=" + rpcHubConnection.ConnectionId);
                        }
                        // Tag is set before registration. From now on, lookups by connection id
                        // and the per-connection services can map the RpcConnection back to this
                        // hub connection.
                        eventArgs.Connection.Tag = rpcHubConnection;
                        bool isNewer = true;
                        bool exists = m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out var existingRpcHubConnection);
                        // Only gateway clients are compared by sequence and time. An ordinary
                        // client always replaces the existing entry for its host.
                        if (exists && rpcHubConnection.IsGatewayClient)
                        {
                            isNewer = IncomingConnectionIsNewer(rpcHubConnection.HostId, existingRpcHubConnection.ConnectSequence, existingRpcHubConnection.ConnectTime, rpcHubConnection.ConnectSequence, rpcHubConnection.ConnectTime);
                        }
                        if (exists)
                        {
                            // An older or equal gateway connection is refused instead of
                            // displacing the newer one.
                            if (!isNewer)
                            {
                                throw new InvalidOperationException("The incoming connection is not the latest connection. HostId=" + rpcHubConnection.HostId + ", ConnectionId=" + rpcHubConnection.ConnectionId);
                            }
                            // A replacement bumps the revision twice: once when the old connection
                            // is removed and marked replaced, once when the new one is added. For
                            // example, revision 7 gives 8 for the old connection and 9 for the new
                            // one.
                            m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out _);
                            // Each change publishes a new array, so readers holding an earlier
                            // array are not affected.
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(item => item.Value).ToArray());
                            connectionsRevision = ++m_connectionsRevision;
                            // Marking the old connection as replaced lets the disconnect handler
                            // skip its map removal, and lets the accept handler apply
                            // MinConnectionReplacedInterval.
                            existingRpcHubConnection.MarkAsReplaced(rpcHubConnection, connectionsRevision);
                            replacedConnectionId = existingRpcHubConnection.ConnectionId;
                            Log.Hub.TraceWarning(new TC(m_tcms, 1501, nameof(RpcServer_ServerConnectingAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectingAsync - Existing connection found for HostId '{0}': [ConnectionId='{1}'] being replaced by: [ConnectionId='{2}']", rpcHubConnection.HostId, replacedConnectionId, rpcHubConnection.ConnectionId);
                            // The old connection is closed on the thread pool, so the lock is not
                            // held during the close. The continuation runs only when the close
                            // faulted or was canceled, and it calls Wait to rethrow the error so
                            // it can be logged.
                            Task.Run(() => existingRpcHubConnection.Connection.DisconnectAsync(DisconnectedReason.LocalClose, m_serverOptions.SendTimeout, null))
                                .ContinueWith(task =>
                                {
                                    try
                                    {
                                        if (task.IsFaulted || task.IsCanceled)
                                        {
                                            task.Wait();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (IsDisposed == false)
                                        {
                                            Log.Hub.TraceError(new TC(m_tcms, 1517, nameof(RpcServer_ServerConnectingAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectingAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}", existingRpcHubConnection, e);
                                        }
                                    }
                                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);
                            // The new connection is added only after the old one is removed and
                            // marked.
                            m_connectionsByHostId.TryAdd(rpcHubConnection.HostId, rpcHubConnection);
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(item => item.Value).ToArray());
                            connectionsRevision = ++m_connectionsRevision;
                        }
                        else
                        {
                            // A first connection for this host bumps the revision once and
                            // replaces nothing.
                            replacedConnectionId = null;
                            m_connectionsByHostId.TryAdd(rpcHubConnection.HostId, rpcHubConnection);
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(item => item.Value).ToArray());
                            connectionsRevision = ++m_connectionsRevision;
                        }
                    }
                    // Carries the new revision and the replaced id, if any. It is stored back into
                    // AcceptTag for RpcServer_ServerConnectedAsync to read.
                    var connectedEventArgs = new RpcHubServerConnectedEventArgs(rpcHubConnection, acceptEventArgs, connectionsRevision, replacedConnectionId);
                    eventArgs.AcceptTag = connectedEventArgs;
                    await OnServerConnectingAsync(connectedEventArgs).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 1550, nameof(RpcServer_ServerConnectingAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectingAsync - Error: {0}", e);
                    }
                    // Rethrown so that a failed registration stops the connection from proceeding.
                    throw;
                }
            }
        }

        /// <summary>
        /// Raises the connected event and, as a Gateway, updates the mesh for a new Gateway client.
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task RpcServer_ServerConnectedAsync(RpcServerConnectedEventArgs eventArgs)
        {
            // Raises ServerConnectedAsync. For a gateway client on a gateway server, it also sends
            // the mesh updates and counts the client in its rebalance group.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1563, nameof(RpcServer_ServerConnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectedAsync"))
            {
                try
                {
                    // These args were placed in AcceptTag by RpcServer_ServerConnectingAsync.
                    var rpcHubServerConnectedEventArgs = (RpcHubServerConnectedEventArgs)eventArgs.AcceptTag;
                    await OnServerConnectedAsync(rpcHubServerConnectedEventArgs).ConfigureAwait(false);
                    if (m_interGateway != null && rpcHubServerConnectedEventArgs.Connection.IsGatewayClient)
                    {
                        try
                        {
                            // Sends the peer updates for the new gateway client, stamped with the
                            // revision from its registration.
                            m_interGateway.SendUpdatesForNewGatewayClient(rpcHubServerConnectedEventArgs.Connection, rpcHubServerConnectedEventArgs.ConnectionsRevision);
                        }
                        catch (Exception e)
                        {
                            if (IsDisposed == false)
                            {
                                Log.Hub.TraceError(new TC(m_tcms, 1582, nameof(RpcServer_ServerConnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectedAsync - Error: {0}", e);
                            }
                            // Rethrown to the outer catch, which logs the error again and rethrows
                            // it. The group count below is then not incremented.
                            throw;
                        }
                        // Only the first group whose predicate matches is incremented, because of
                        // the break. The disconnect handler decrements the same first match.
                        if (m_serverOptions.RebalanceGroups != null)
                        {
                            foreach (var group in m_serverOptions.RebalanceGroups)
                            {
                                if (group.Value(rpcHubServerConnectedEventArgs.Connection))
                                {
                                    // The per-group counts are changed under a lock on that
                                    // dictionary. For example, the first client in group "A" takes
                                    // its count from 0 to 1.
                                    lock (m_interGateway.m_connectedClientsByGroup)
                                    {
                                        m_interGateway.m_connectedClientsByGroup.TryGetValue(group.Key, out var count);
                                        m_interGateway.m_connectedClientsByGroup[group.Key] = count + 1;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 1614, nameof(RpcServer_ServerConnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerConnectedAsync - Error: {0}", e);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Unregisters the disconnected connection, raises the disconnected event and, as a Gateway, updates the mesh.
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task RpcServer_ServerDisconnectedAsync(RpcServerDisconnectedEventArgs eventArgs)
        {
            // Removes the closed connection from the host map unless it was replaced, raises
            // ServerDisconnectedAsync, and on a gateway tells inter-gateway peers and lowers the
            // group count.
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1624, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerDisconnectedAsync"))
            {
                try
                {
                    // The Tag is null when the connection never reached the Tag assignment in the
                    // connecting handler. Such a connection is skipped without an event.
                    var rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
                    string replacedBy;
                    long connectionsRevision;
                    lock (m_connectionsByHostId)
                    {
                        if (rpcHubConnection == null)
                        {
                            return;
                        }
                        // A replaced connection was already removed during replacement, so only
                        // connections that were not replaced go through the lookup below.
                        replacedBy = rpcHubConnection.GetReplacedBy();
                        if (replacedBy == null)
                        {
                            if (m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out var existingRpcHubConnection))
                            {
                                // The entry is removed only if the map still holds this very
                                // connection. This prevents deleting a newer connection registered
                                // under the same host id.
                                if (ReferenceEquals(existingRpcHubConnection, rpcHubConnection))
                                {
                                    m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out _);
                                    Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(item => item.Value).ToArray());
                                    connectionsRevision = ++m_connectionsRevision;
                                }
                                else
                                {
                                    // A different connection under the same host that was not
                                    // marked replaced is unexpected. The map is left alone and the
                                    // revision the connection itself reports is used.
                                    connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                                    var traceContext = new TC(m_tcms, 1653, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath);
                                    traceContext.Add("*Event");
                                    traceContext.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                                    Log.Hub.TraceWarning(traceContext, "RpcHubServer.RpcServer_ServerDisconnectedAsync - UNEXPECTED: disconnected connection: [{0}]\nis not the same as existing connection: [{1}]", rpcHubConnection, existingRpcHubConnection);
                                }
                            }
                            else
                            {
                                // The host id is missing from the map, for example after a restart
                                // cleared it. The map is left unchanged.
                                connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                                var traceContext = new TC(m_tcms, 1667, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath);
                                traceContext.Add("*Event");
                                traceContext.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                                Log.Hub.TraceWarning(traceContext, "RpcHubServer.RpcServer_ServerDisconnectedAsync - UNEXPECTED: Failed to lookup disconnected connection: [{0}]", rpcHubConnection);
                            }
                        }
                        else
                        {
                            // For a replaced connection, the revision comes from the connection
                            // itself, not from the counter.
                            connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                        }
                    }
                    Log.Hub.TraceInformation(new TC(m_tcms, 1682, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerDisconnectedAsync - [{0}] ConnectionsRevision={1}{2}"
                                           , rpcHubConnection, connectionsRevision
                                           , eventArgs.ExceptionCaught != null ? " caused by: " + Environment.NewLine + eventArgs.ExceptionCaught.GetBaseException().Message : string.Empty);
                    var disconnectedEventArgs = new RpcHubServerDisconnectedEventArgs(rpcHubConnection, connectionsRevision, eventArgs.Reason, eventArgs.CloseStatusDescription, eventArgs.ExceptionCaught, replacedBy);
                    try
                    {
                        // A handler failure is logged here, so the gateway cleanup below still
                        // runs.
                        await OnServerDisconnectedAsync(disconnectedEventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (IsDisposed == false)
                        {
                            Log.Hub.TraceError(new TC(m_tcms, 1698, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerDisconnectedAsync - OnServerDisconnectedAsync failed: {0}", e);
                        }
                    }
                    // Only gateway clients on a gateway server affect the mesh and the group
                    // counts.
                    if (m_interGateway != null && rpcHubConnection.IsGatewayClient)
                    {
                        // Each inter-gateway peer is told that this client's connection was
                        // removed, at this revision.
                        if (m_interGateway.m_virtualsEnabled)
                        {
                            var request = new RpcInterGatewayUpdateConnectionsRequest()
                            {
                                Revision = connectionsRevision,
                                Removed = new RpcInterGatewayVirtualConnectionInfo[1] { new RpcInterGatewayVirtualConnectionInfo(rpcHubConnection.HostId, eventArgs.Connection.ConnectionId, rpcHubConnection.RpcHubVersion.ToString(), rpcHubConnection.ConnectSequence, rpcHubConnection.ConnectTime) },
                            };
                            m_interGateway.ForEachConnectionOneWay(peerConnection =>
                            {
                                Log.Hub.TraceVerbose(new TC(m_tcms, 1722, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerDisconnectedAsync - Updating peer: [{0}] with Removed: [{1}], ConnectionsRevision={2}", peerConnection, rpcHubConnection, connectionsRevision);
                                peerConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).UpdateConnectionsOneWay(request);
                            });
                        }
                        // Decrements the first matching group, mirroring the increment in
                        // RpcServer_ServerConnectedAsync. For example, a count of 1 drops to 0.
                        if (m_serverOptions.RebalanceGroups != null)
                        {
                            foreach (var group in m_serverOptions.RebalanceGroups)
                            {
                                if (group.Value(rpcHubConnection))
                                {
                                    lock (m_interGateway.m_connectedClientsByGroup)
                                    {
                                        m_interGateway.m_connectedClientsByGroup.TryGetValue(group.Key, out var count);
                                        m_interGateway.m_connectedClientsByGroup[group.Key] = count - 1;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_tcms, 1758, nameof(RpcServer_ServerDisconnectedAsync), TraceFilePath), "RpcHubServer.RpcServer_ServerDisconnectedAsync - Error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Registered only for non-gateway servers. It empties the host map and publishes an empty
        /// array. The revision is not bumped.
        /// </summary>
        private Task RpcServer_RestartedAsync(EventArgs e)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 1767, nameof(RpcServer_RestartedAsync), TraceFilePath), "RpcHubServer.RpcServer_RestartedAsync"))
            {
                if (IsGatewayServer == false)
                {
                    lock (m_connectionsByHostId)
                    {
                        // Clients register again when their connect handshake comes back.
                        m_connectionsByHostId.Clear();
                        Interlocked.Exchange(ref m_connections, Array.Empty<RpcHubConnection>());
                    }
                }
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The RpcHubServer implementation to respond to stuff coming from a client (RpcHubClient.IRpcHubServer)
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Using client intended implementation naming")]
        private sealed class RpcHubServerTarget : IRpcServerService, IRpcHubServer, IRpcGatewayServer
        {
            #region Private

            /// <summary>
            /// Both fields are set by the Connected callback before any call on this object, and
            /// point to the owning hub and this object's hub connection.
            /// </summary>
            private RpcHubServer m_rpcHubOwner;
            private RpcHubConnection m_rpcHubConnection;
            /// <summary>
            /// The pending timeout disconnect. Each CheckConnectionAsync cancels the current one
            /// and schedules a new one, so a client that keeps calling is never disconnected by it.
            /// </summary>
            private IDeferredSchedulerWorkItem m_workItem;

            #endregion Private

            #region Public

            /// <summary>
            /// Binds this per-connection service to its hub and connection.
            /// </summary>
            void IRpcServerService.Connected(RpcService rpcService, RpcServerConnectedEventArgs eventArgs)
            {
                if (rpcService is null)
                {
                    throw new ArgumentNullException(nameof(rpcService));
                }
                if (eventArgs is null)
                {
                    throw new ArgumentNullException(nameof(eventArgs));
                }
                // The server's Tag is the hub, set in StartServerAsync.
                m_rpcHubOwner = (RpcHubServer)eventArgs.Connection.Owner.Tag;
                // The connection Tag was set by RpcServer_ServerConnectingAsync before the
                // connection completed.
                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            /// <summary>
            /// RpcHubServer.RpcHubServerTarget - Implements IRpcHubServer.CheckConnectionAsync
            /// </summary>
            /// <param name="request"></param>
            /// <returns></returns>
            async Task<RpcHubCheckConnectionReply> IRpcHub.CheckConnectionAsync(RpcHubCheckConnectionRequest request)
            {
                // Each call pushes back the idle disconnect and may return a newer servers list.
                // If the host id is no longer registered, a disconnect is scheduled one second
                // later.
                try
                {
                    // The old timeout is cancelled first, so it cannot fire while this call is
                    // running.
                    StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_workItem);
                    var reply = new  RpcHubCheckConnectionReply();
                    // A null request skips the servers-list query, and the default interval is
                    // used below.
                    if (request != null)
                    {
                        var eventArgs = new RpcHubQueryServersListEventArgs(m_rpcHubConnection, request.ServersListRevisionNumber);
                        await m_rpcHubOwner.OnQueryServersListAsync(eventArgs).ConfigureAwait(false);
                        if(eventArgs.ServersList != null)
                        {
                            // Only a strictly newer revision is sent. For example, if the client
                            // holds 5, a handler answering 5 is warned about and nothing is sent,
                            // while 6 is sent.
                            if(eventArgs.NewRevision <= eventArgs.CurrentRevision)
                            {
                                Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms, 1840, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - Unexpected: NewRevision={0} CurrentRevision={1}. Servers list will not be sent to the client.", eventArgs.NewRevision, eventArgs.CurrentRevision);
                            }
                            else
                            {
                                reply.ServersListRevisionNumber = eventArgs.NewRevision;
                                // Copied into a new dictionary with an ordinal key comparer.
                                reply.ServersList = eventArgs.ServersList.ToDictionary(item => item.Key, item => item.Value, StringComparer.Ordinal);
                            }
                        }
                    }
                    // Prefix for the timeout trace. It stays empty when the host is no longer
                    // registered.
                    var message = "";
                    TimeSpan next;
                    // Checked by key only, against the owner's current host map.
                    if (!m_rpcHubOwner.m_connectionsByHostId.ContainsKey(m_rpcHubConnection.HostId)) // Lookup by host in case it has been replaced!
                    {
                        next = Constants.TimeSpanOneSecond;
                        Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms, 1855, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - [{0}] is invalid. Disconnect the connection in {1}", m_rpcHubConnection, next);
                    }
                    else
                    {
                        if (request != null && request.NextCallIn > TimeSpan.Zero)
                        {
                            // The client's stated interval plus 120 s of grace. For example,
                            // NextCallIn of 30 s means a disconnect if the next call does not
                            // arrive within 150 s.
                            next = request.NextCallIn + TimeSpan.FromSeconds(120);
                            message = "Timeout: " + request.NextCallIn.ToString() + " ";
                            Log.Hub.TraceInformation(new TC(m_rpcHubOwner.m_tcms, 1871, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - [{0}] is OK. Next call expected within {1}", m_rpcHubConnection, request.NextCallIn);
                            // The connected-client count is filled in only when the client gave an
                            // interval.
                            reply.ConnectedClients = m_rpcHubOwner.m_connections.Length;
                            await m_rpcHubOwner.HandleCheckConnectionAsync(m_rpcHubConnection, request, reply).ConfigureAwait(false);
                        }
                        else
                        {
                            // Without a usable interval, the default maximum interval plus the
                            // same 120 s grace is used.
                            var maxInterval = IntervalSequencer.DefaultMaxInterval;
                            next = maxInterval + TimeSpan.FromSeconds(120);
                            message = "Timeout: " + maxInterval.ToString() + " ";
                            Log.Hub.TraceInformation(new TC(m_rpcHubOwner.m_tcms, 1862, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - [{0}] is OK. Next call expected within {1} (default)", m_rpcHubConnection, maxInterval);
                            await m_rpcHubOwner.HandleCheckConnectionAsync(m_rpcHubConnection, request, reply).ConfigureAwait(false);
                        }
                    }
                    // Schedules the timeout disconnect. The lambda reads the field and ignores the
                    // state argument that is passed in.
                    m_workItem = StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(next, rpcHubConnection =>
                    {
                        Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms, 1880, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - {0}Disconnecting [{1}]", message, m_rpcHubConnection);
                        // Closed with reason Timeout on the thread pool. As in replacement, only a
                        // faulted or canceled close runs the logging continuation.
                        Task.Run(() => m_rpcHubConnection.Connection.DisconnectAsync(DisconnectedReason.Timeout, RpcConnection.DefaultDisconnectTimeout, null))
                            .ContinueWith(task =>
                            {
                                try
                                {
                                    if (task.IsFaulted || task.IsCanceled)
                                    {
                                        task.Wait();
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (m_rpcHubOwner.IsDisposed == false)
                                    {
                                        Log.Hub.TraceError(new TC(m_rpcHubOwner.m_tcms, 1892, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}", m_rpcHubConnection, e);
                                    }
                                }
                            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);
                    }, m_rpcHubConnection);
                    return reply;
                }
                catch (Exception e)
                {
                    if (m_rpcHubOwner.IsDisposed == false)
                    {
                        Log.Hub.TraceError(new TC(m_rpcHubOwner.m_tcms, 1908, nameof(IRpcHub.CheckConnectionAsync), TraceFilePath), "RpcHubServerTarget.CheckConnectionAsync - Error: {0}", e);
                    }
                    // After logging, the error goes back to the calling client.
                    throw;
                }
            }

            /// <summary>
            /// RpcHubServer.RpcHubServerTarget - Implements IRpcHubServer.ExchangePropertiesAsync
            /// </summary>
            /// <param name="properties"></param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.ExchangePropertiesAsync(Properties properties)
            {
                // Raises the properties event as a single-target exchange. If the handler fails,
                // t.Result throws in the continuation, so the returned task faults.
                return m_rpcHubOwner.OnServerPropertiesReceivedAsync(m_rpcHubConnection, (DynamicProperties)properties.Dictionary, PropertiesReceivedScenario.SingleTarget).ContinueWith(t => new Properties() { Dictionary = (Dictionary<string, object>)t.Result }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            /// <summary>
            /// RpcHubServer.RpcHubServerTarget - Implements IRpcHubServer.MulticastPropertiesAsync
            /// </summary>
            /// <param name="properties"></param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.MulticastPropertiesAsync(Properties properties)
            {
                // Same as ExchangePropertiesAsync, but tagged as a multicast.
                return m_rpcHubOwner.OnServerPropertiesReceivedAsync(m_rpcHubConnection, (DynamicProperties)properties.Dictionary, PropertiesReceivedScenario.Multicast).ContinueWith(t => new Properties() { Dictionary = (Dictionary<string, object>)t.Result }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            /// <summary>
            /// RpcHubServer.RpcHubServerTarget - Implements IRpcHubServer.SendPropertiesOneWay
            /// </summary>
            /// <param name="properties"></param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.SendPropertiesOneWay(Properties properties)
            {
                // One-way path: the event runs on the thread pool and nothing is returned to the
                // sender.
                m_rpcHubOwner.OnPropertiesReceivedOneWay(m_rpcHubConnection, (DynamicProperties)properties.Dictionary, PropertiesReceivedScenario.SingleTarget);
            }

            /// <summary>
            /// RpcHubServer.RpcHubServerTarget - Implements IRpcHubServer.MulticastPropertiesOneWay
            /// </summary>
            /// <param name="properties"></param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.MulticastPropertiesOneWay(Properties properties)
            {
                // One-way path tagged as a multicast.
                m_rpcHubOwner.OnPropertiesReceivedOneWay(m_rpcHubConnection, (DynamicProperties)properties.Dictionary, PropertiesReceivedScenario.Multicast);
            }

            /// <summary>
            /// Implements IRpcGatewayServer.DispatchFailedOneWay
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayServer.DispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
            {
                // Forwards to ClientDispatchFailed, which hands the id to the inter-gateway.
                m_rpcHubOwner.ClientDispatchFailed(m_rpcHubConnection, request);
            }

            /// <summary>
            /// Cancels any pending timeout disconnect, so a disposed service leaves no timer
            /// behind. Errors from the cancel are ignored.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_workItem);
                }
                catch
                {
                    // ignored;
                }
            }

            #endregion Public
        }

        /// <summary>
        /// The RpcHubBytesTarget implementation to respond to IRpcBytesReceiver.BytesReceived from the Bytes service
        /// </summary>
        private sealed class RpcHubBytesTarget : IRpcBytesReceiver, IRpcServerBytesService
        {
            #region Private

            /// <summary>
            /// Bound in Connected in the same way as RpcHubServerTarget. Incoming byte streams are
            /// passed on to the hub's OnBytesReceived together with this connection.
            /// </summary>
            private RpcHubServer m_rpcHubOwner;
            private RpcHubConnection m_rpcHubConnection;

            #endregion Private

            #region Public

            /// <summary>
            /// Recovers the hub from the server's Tag and the hub connection from the connection's
            /// Tag.
            /// </summary>
            void IRpcServerBytesService.Connected(RpcServerConnectedEventArgs eventArgs)
            {
                if (eventArgs is null)
                {
                    throw new ArgumentNullException(nameof(eventArgs));
                }
                m_rpcHubOwner = (RpcHubServer)eventArgs.Connection.Owner.Tag;
                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            /// <summary>
            /// Implementation of IRpcBytesReceiver.BytesReceived
            /// </summary>
            /// <param name="rpcConnection"></param>
            /// <param name="stream"></param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcBytesReceiver.BytesReceived(RpcConnection rpcConnection, Stream stream)
            {
                // Passes the stream together with the hub connection bound at connect time. The
                // rpcConnection argument is not used.
                m_rpcHubOwner.OnBytesReceived(m_rpcHubConnection, stream);
            }
            #endregion Public
        }

        /// <summary>
        /// Routes the server lifecycle into the hub. The hub handler runs before base for accept,
        /// connecting and disconnected, and after base for connected. Results and listener creation
        /// are also delegated.
        /// </summary>
        internal class InternalRpcServer : RpcServer
        {
            #region Fields

            /// <summary>
            /// The hub this server reports to. GatewayRpcServer also uses it to reach the
            /// inter-gateway.
            /// </summary>
            protected RpcHubServer m_rpcHubServer;

            #endregion Fields

            #region Constructors

            public InternalRpcServer(RpcHubServer rpcHubServer, RpcOptions rpcOptions) : base(rpcOptions)
            {
                m_rpcHubServer = rpcHubServer;
            }

            #endregion Constructors

            #region Protected methods

            /// <summary>
            /// RpcHubServer.OnServerAcceptConnectionAsync
            /// </summary>
            /// <param name="eventArgs"></param>
            /// <returns></returns>
            protected override async Task OnServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs eventArgs)
            {
                // The hub's handshake check runs first. Base accept processing runs only if the
                // connection was accepted.
                await m_rpcHubServer.RpcServer_ServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);
                if (eventArgs.IsAccepted)
                {
                    await  base.OnServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);
                }
            }

            /// <summary>
            /// RpcHubServer.OnServerDisconnectedAsync
            /// </summary>
            /// <param name="eventArgs"></param>
            /// <returns></returns>
            protected override async Task OnServerDisconnectedAsync(RpcServerDisconnectedEventArgs eventArgs)
            {
                // Specifically, we want this to fire before the OnServerDisconnectedAsync of the approval service...
                await m_rpcHubServer.RpcServer_ServerDisconnectedAsync(eventArgs).ConfigureAwait(false);
                // The hub has already removed its registration by the time base disconnect
                // processing runs.
                await base.OnServerDisconnectedAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// RpcHubServer.OnServerConnectingAsync
            /// </summary>
            /// <param name="eventArgs"></param>
            /// <returns></returns>
            protected override async Task OnServerConnectingAsync(RpcServerConnectedEventArgs eventArgs)
            {
                // Registration must succeed first. If the hub handler throws, base connecting is
                // skipped.
                await m_rpcHubServer.RpcServer_ServerConnectingAsync(eventArgs).ConfigureAwait(false);
                await base.OnServerConnectingAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// RpcHubServer.OnServerConnectedAsync
            /// </summary>
            /// <param name="eventArgs"></param>
            /// <returns></returns>
            protected override async Task OnServerConnectedAsync(RpcServerConnectedEventArgs eventArgs)
            {
                // Base runs first, so the hub's connected event sees a connection the base server
                // has finished setting up.
                await base.OnServerConnectedAsync(eventArgs).ConfigureAwait(false);
                await m_rpcHubServer.RpcServer_ServerConnectedAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// RpcHubServer.OnRpcRoundtrip
            /// </summary>
            /// <param name="rpcRoundtripArgs"></param>
            /// <param name="localElapsed"></param>
            /// <param name="remoteElapsed"></param>
            /// <param name="sendLatency"></param>
            /// <param name="networkLatency"></param>
            /// <param name="dispatchLatency"></param>
            /// <param name="totalLatency"></param>
            internal protected override void OnRpcRoundtrip(IRpcRoundtripArgs rpcRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
            {
                // The cast assumes this server's round-trip args implement IRpcHubRoundtripArgs.
                m_rpcHubServer.OnRpcRoundtrip((IRpcHubRoundtripArgs)rpcRoundtripArgs, localElapsed, remoteElapsed, sendLatency, networkLatency, dispatchLatency, totalLatency);
            }

            internal protected override object ConvertExceptionToResult(RpcConnection rpcConnection, Exception exception)
            {
                // Maps the RpcConnection to its hub connection through the Tag set during
                // connecting.
                return m_rpcHubServer.ConvertExceptionToResult((RpcHubConnection)rpcConnection.Tag, exception);
            }

            internal protected override Exception ConvertResultToException(RpcConnection rpcConnection, IRpcRequestInfo requestInfo, Object result)
            {
                return m_rpcHubServer.ConvertResultToException((RpcHubConnection)rpcConnection.Tag, requestInfo, result);
            }

            /// <summary>
            /// Reports a missing inter-gateway target back to the gateway client on this
            /// connection.
            /// </summary>
            internal override void HandleInterGatewayNotFound(RpcConnection rpcConnection, string interGatewayId)
            {
                m_rpcHubServer.HandleForwardTargetNotFound((RpcHubConnection)rpcConnection.Tag, interGatewayId);
            }

            /// <summary>
            /// Base implementation doesn't create a listener.
            /// </summary>
            internal Task<IWebSocketListener> BaseCreateSocketListenerAsync(RpcServer handler, string[] prefixes)
            {
                // Calls the base RpcServer listener directly, skipping the override below.
                return base.CreateSocketListenerAsync(handler, prefixes);
            }

            /// <summary>
            /// Calls m_rpcHubServer.CreateSocketListener, which gives the end-user the ability to return custom implementations of IWebSocketListener.
            /// </summary>
            /// <param name="handler"></param>
            /// <param name="prefixes"></param>
            /// <returns></returns>
            protected override Task<IWebSocketListener> CreateSocketListenerAsync(RpcServer handler, string[] prefixes)
            {
                // Sends listener creation to the hub's virtual method. By default that method
                // comes back through BaseCreateSocketListenerAsync.
                return m_rpcHubServer.CreateSocketListenerAsync(handler, prefixes);
            }

            #endregion Protected methods

            #region Internal Properties

            /// <summary>
            /// RpcHubServer.InternalRpcServer - WebSocketListener
            /// </summary>
            internal IWebSocketListener WebSocketListener { get => base.WebSocketListener; }

            #endregion Internal Properties
        }

        /// <summary>
        /// Gateway variant of the server. It looks up forward targets in the inter-gateway's client
        /// and server connection maps, and picks call-balancing connections in turn.
        /// </summary>
        private sealed class GatewayRpcServer : InternalRpcServer
        {
            /// <summary>
            /// Set by Init and replaced when the inter-gateway client stops. Searched first when
            /// looking up forward targets.
            /// </summary>
            ConcurrentDictionary<String, RpcConnection> m_interGatewayClientConnections;
            /// <summary>
            /// Searched only when the client map does not have the id.
            /// </summary>
            ConcurrentDictionary<String, RpcConnection> m_interGatewayServerConnections;
            /// <summary>
            /// Replaced as a whole under lock, never changed in place, so
            /// NextConnectionForForwarding can read one array without locking.
            /// </summary>
            RpcConnection[] m_interGatewayConnections = Array.Empty<RpcConnection>();
            /// <summary>
            /// Starts at int.MaxValue, so the first increment wraps to int.MinValue. As a uint that
            /// is 2147483648, and with 2 connections, 2147483648 % 3 = 2, so the first pick is the
            /// null slot.
            /// </summary>
            int m_slot = int.MaxValue;

            public GatewayRpcServer(RpcHubServer rpcHubServer, RpcOptions rpcOptions) : base(rpcHubServer, rpcOptions)
            {
            }

            /// <summary>
            /// Must run after StartInterGatewayAsync, which StartServerAsync ensures. It needs the
            /// inter-gateway's client and server to exist.
            /// </summary>
            internal void Init()
            {
                // When the inter-gateway client stops, its current connection map is read again,
                // if the client is still present.
                m_rpcHubServer.m_interGateway.m_rpcClient.StoppedAsync += e =>
                {
                    if (m_rpcHubServer.m_interGateway.m_rpcClient != null)
                    {
                        Interlocked.Exchange(ref m_interGatewayClientConnections, m_rpcHubServer.m_interGateway.m_rpcClient.m_connections);
                    }
                    return Task.CompletedTask;
                };
                // Sets the map only if it is still null, so it does not overwrite a value already
                // set by a stop handler.
                Interlocked.CompareExchange(ref m_interGatewayClientConnections, m_rpcHubServer.m_interGateway.m_rpcClient.m_connections, null);
                // The same stop-handler pattern as above, for the inter-gateway server's
                // connection map.
                m_rpcHubServer.m_interGateway.m_rpcServer.StoppedAsync += e =>
                {
                    if (m_rpcHubServer.m_interGateway.m_rpcServer != null)
                    {
                        Interlocked.Exchange(ref m_interGatewayServerConnections, m_rpcHubServer.m_interGateway.m_rpcServer.m_connections);
                    }
                    return Task.CompletedTask;
                };
                Interlocked.CompareExchange(ref m_interGatewayServerConnections, m_rpcHubServer.m_interGateway.m_rpcServer.m_connections, null);
            }

            internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
            {
                // Gateway connections use the gateway transport, with the same send-ack option and
                // send thread pool.
                return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
            }

            /// <summary>
            /// Returns the matching peer connection, or null when neither map has the id.
            /// </summary>
            internal override RpcConnection LookupConnectionForForwarding(String connectionId)
            {
                if (!m_interGatewayClientConnections.TryGetValue(connectionId, out var peerRpcConnection))
                {
                    m_interGatewayServerConnections.TryGetValue(connectionId, out peerRpcConnection);
                }
                return peerRpcConnection;
            }

            /// <summary>
            /// Reports a forward with no destination back to the gateway client it came from.
            /// </summary>
            internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, String destinationId)
            {
                m_rpcHubServer.HandleForwardTargetNotFound((RpcHubConnection)rpcConnection.Tag, destinationId);
            }

            /// <summary>
            /// Cycles through the connections plus one extra slot that returns null. With 2
            /// connections the slots run 0, 1, null, 0, 1, null and so on. With no connections, the
            /// result is always null.
            /// </summary>
            internal override RpcConnection NextConnectionForForwarding()
            {
                var local = m_interGatewayConnections;
                // The unsigned cast keeps the modulo from going negative after the counter wraps.
                int slot = (int)(unchecked((UInt32)Interlocked.Increment(ref m_slot)) % (local.Length + 1));
                if (slot >= local.Length)
                {
                    return null;
                }
                return local[slot];
            }

            /// <summary>
            /// Gives the add and remove methods an object to lock on.
            /// </summary>
            private object This { get => this; }

            internal void AddCallBalancingConnetion(RpcConnection connection)
            {
                lock (This)
                {
                    // Builds a new array with the connection appended. Readers holding the old
                    // array are not affected.
                    m_interGatewayConnections = [.. m_interGatewayConnections, connection];
                }
            }

            internal void RemoveCallBalancingConnetion(RpcConnection connection)
            {
                lock (This)
                {
                    // Builds a new array without any entry equal to this connection, so every
                    // occurrence of it is removed.
                    m_interGatewayConnections = m_interGatewayConnections.Where(c => (c != connection)).EnumerableToVector();
                }
            }
        }

        #endregion Private
    }
}
