/*
 * Applies gateway notifications to an RpcHubClient. UpdateVirtualConnections removes and adds
 * virtual connections in both the host-id map and the owning RpcClient's connection table under
 * one lock, then publishes a fresh connection snapshot and raises removed/added events. The
 * forward and dispatch failure handlers pass a connection id and an exception factory to
 * FailVirtualConnection. Rebalance resolves a suggested server URI, records it and disconnects the
 * calling gateway connection. Each of the four handlers traces its errors and swallows them.
 * Within one request, removals always run before additions, and every step checks m_refCount so a
 * zero count stops the work at once.
 */
using System;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Obrotro.Diagnostics.Tracing;

using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;
using Obrotro.Networking.WebSocket.Rpc;


namespace Obrotro.Networking.WebSocket.Hub
{
    #region RpcHubClient
    /// <summary>
    /// Class that encapsulates a client to a RpcHub. RpcHubClient is responsible for creating an RpcClient which is connected
    /// to an RpcHub and then tracking all clients of the RpcHub.  Rpc calls to individual clients are routed to individual
    /// RpcConnection objects.
    /// </summary>
    public partial class RpcHubClient : IDisposable, IAsyncDisposable, IHaveRpcRequestReplyInspectors
    {
        #region implement RpcHubClient
        #region Internal and Private Methods
        /// <summary>
        /// Runs in two phases inside the lock, removals first and then additions. Each phase
        /// touches m_connectionsByHostId (keyed by HostId) and, when rpcOwner is given,
        /// rpcOwner.m_connections (keyed by connection id). Disconnects of dropped or replaced
        /// connections are started on the thread pool so they run outside the lock. A null Removed
        /// or Added list skips that phase.
        /// </summary>
        internal void UpdateVirtualConnections(RpcClient rpcOwner, bool isClient, RpcHubConnection gatewayHubConnection, RpcHubGatewayUpdateConnectionsRequest request)
        {
            const string sourceFile = @"C:\tc\work\b56718ccd5b5dc49\libs\csharp\websocket\src\hub\RpcHubClient.cs";

            // Get a StringBuilder from our thread static StringBuilderPool, use it to
            // construct the trace message, and return it to the StringBuilderPool
            // for reuse.
            var sb = ThreadStaticStringBuilder.Acquire("RpcHubClient.UpdateVirtualConnections - From: [").Append(gatewayHubConnection).Append(']');
            // The trace text lists each added and removed entry. It is built before any state
            // changes, so the entry trace shows the request exactly as it was received.
            if (request.Added != null)
            {
                sb.Append(" \nAdded: {\n");
                foreach (var c in request.Added)
                {
                    sb.Append("   [HostId=\"").Append(c.HostId).Append("\", ConnectionId=\"").Append(c.ConnectionId).Append("], \n");
                }
                // The three characters dropped are the comma, the space and the newline that
                // follow the final entry.
                sb.Length -= 3; // Remove trailing ", " 
                sb.Append("\n}");
            }
            if (request.Removed != null)
            {
                sb.Append(" \nRemoved: {\n");
                foreach (var c in request.Removed)
                {
                    sb.Append("   [HostId=\"").Append(c.HostId).Append("\", ConnectionId=\"").Append(c.ConnectionId).Append("], \n");
                }
                sb.Length -= 3; // Remove trailing ", " 
                sb.Append("\n}");
            }
            var entryContext = new TC(m_tcms, 4868, nameof(UpdateVirtualConnections), sourceFile);
            entryContext.Add("*Event");
            Tracing.Log.Hub.TraceEntry(entryContext, ThreadStaticStringBuilder.ReleaseToString(sb));

            try
            {
                // gwRConUri is a relative Uri built from the gateway's ConnectionId, and it is
                // also passed to each RpcHubConnection created below. Later RequestUri comparisons
                // therefore match only entries that came through this same gateway connection.
                var gwCon = gatewayHubConnection.Connection;
                // A ConnectionId that is not a valid relative URI throws here. The catch below
                // handles it before any map is changed.
                var gwRConUri = new Uri(gwCon.ConnectionId, UriKind.Relative);

                // Holding this lock keeps the removals, the additions, the snapshot swap and both
                // events in one ordered step relative to other code that locks the same map.
                lock (this.m_connectionsByHostId)
                {
                    List<RpcHubConnection> removedConnections = null;
                    if (request.Removed != null)
                    {
                        removedConnections = new List<RpcHubConnection>();

                        foreach (var c in request.Removed)
                        {
                            // A zero m_refCount returns at once, even mid-list. The entries
                            // already processed stay changed, but the snapshot and the events are
                            // skipped; only the exit trace in finally still runs.
                            if (m_refCount == 0)
                                return;

                            RpcHubConnection rpcHubConnection;
                            // All three must match: the host is in the map, it has the same
                            // ConnectionId, and it arrived through this gateway. Example: a
                            // removal for host H sent by gateway G1 while the map holds H through
                            // G2 fails the Uri check, so H's hub entry is kept and only the else
                            // branch runs.
                            if (this.m_connectionsByHostId.TryGetValue(c.HostId, out rpcHubConnection) && c.ConnectionId == rpcHubConnection.ConnectionId && gwRConUri == rpcHubConnection.RequestUri)
                            {
                                // The object returned by TryRemove is what goes into
                                // removedConnections and later into the removed event.
                                this.m_connectionsByHostId.TryRemove(c.HostId, out var cmi);
                                removedConnections.Add(cmi);
                                Tracing.Log.Hub.TraceInformation(new TC(m_tcms, 4898, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - Remove [{0}]", cmi);

                                // A failed removal from the Rpc table is only traced. The hub
                                // entry is already gone, and the disconnect below still starts.
                                if (rpcOwner != null && !rpcOwner.m_connections.TryRemove(c.ConnectionId, out var conn))
                                {
                                    if (m_refCount == 0)
                                        return;

                                    Tracing.Log.Hub.TraceWarning(new TC(m_tcms, 4904, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - Remove [HostId '{0}', GatewayId='{1}', ConnectSequence={2}, ConnectTime={3}] " +
                                        "successfully removed from Hub collection but it doesn't exist in Rpc collection", c.HostId, c.ConnectionId, c.ConnectSequence.ToString(CultureInfo.InvariantCulture), c.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                }

                                // This is to prevent the upcoming InternalDisconnectedAsync call from accessing 
                                // m_connectionsByHostId (on RpcHubClient) while the lock is still held.  
                                // Since this is a trivial task do not attempt to
                                // throttle by TaskController but rather Task.Run it, to reduce instrumentation.
                                _ = Task.Run(() =>
                                {
                                    // The returned task is discarded, so any failure of the
                                    // disconnect is not observed by this method.
                                    return rpcHubConnection.Connection.InternalDisconnectedAsync(DisconnectedReason.VirtualConnectionRemoved, null, null);
                                });
                            }
                            else
                            {
                                // When the hub entry does not match, a connection id still present
                                // in the Rpc table is removed and warned about. No disconnect
                                // starts and nothing is added to removedConnections.
                                if (rpcOwner != null && rpcOwner.m_connections.TryRemove(c.ConnectionId, out var conn))
                                {
                                    if (m_refCount == 0)
                                        return;

                                    Tracing.Log.Hub.TraceWarning(new TC(m_tcms, 4918, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - Remove [HostId '{0}', GatewayId='{1}', ConnectSequence={2}, ConnectTime={3}] " +
                                        "was not found in Hub collection but was successfully removed from Rpc collection", c.HostId, c.ConnectionId, c.ConnectSequence.ToString(CultureInfo.InvariantCulture), c.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    }

                    List<RpcHubConnection> addedConnections = null;
                    // Additions need an owner because each new RpcConnection is built for rpcOwner
                    // and registered in its table. With a null owner, the Added list is ignored
                    // without a trace.
                    if (rpcOwner != null && request.Added != null)
                    {
                        bool addCons;
                        // Any one gate rejects the whole Added batch: the gateway is closed or
                        // closing, or, in gateway-client mode, its HostId is missing from the map
                        // or maps to a different object. Each rejection is traced together with
                        // the entries it drops.
                        if (gatewayHubConnection.IsClosedOrClosing)
                        {
                            var closingContext = new TC(m_tcms, 4936, nameof(UpdateVirtualConnections), sourceFile);
                            closingContext.Add("*Event");
                            Tracing.Log.Hub.TraceWarning(closingContext,
                                "RpcHubClient.UpdateVirtualConnections - Not adding any virtual connections because calling Gateway connection: [{0}] is closed or closing. " +
                                "\nNot added: {{\n   {1}\n}}",
                                    gatewayHubConnection, string.Join(",\n   ", request.Added.Select(c => "[" + c + "]")));
                            addCons = false;
                        }
                        //R2501, 4395 Make updates to existing GatewayClient connection so that we're not left with a closed GatewayClient with open virtual connections
                        //If GatewayClient, ensure this gatewayHubConnection hasn't already been replaced by a isClient:true GatewayClient connection.
                        else if (m_isGatewayClient)
                        {
                            // In gateway-client mode the caller's own hub connection is looked up
                            // by its HostId. ReferenceEquals then detects a caller that has
                            // already been superseded by another object under that key.
                            if (!m_connectionsByHostId.TryGetValue(gatewayHubConnection.HostId, out var currentGatewayClientHubCon))
                            {
                                var lookupContext = new TC(m_tcms, 4946, nameof(UpdateVirtualConnections), sourceFile);
                                lookupContext.Add("*Event");
                                Tracing.Log.Hub.TraceWarning(lookupContext,
                                    "RpcHubClient.UpdateVirtualConnections - Not adding any virtual connections because GatewayClient connection: [{0}] cannot be looked up by HostId. " +
                                    "\nNot added: {{\n   {1}\n}}",
                                        gatewayHubConnection, string.Join(",\n   ", request.Added.Select(c => "[" + c + "]")));
                                addCons = false;
                            }
                            else if (!ReferenceEquals(gatewayHubConnection, currentGatewayClientHubCon))
                            {
                                var mismatchContext = new TC(m_tcms, 4954, nameof(UpdateVirtualConnections), sourceFile);
                                mismatchContext.Add("*Event");
                                Tracing.Log.Hub.TraceWarning(mismatchContext,
                                    "RpcHubClient.UpdateVirtualConnections - Not adding any virtual connections because the current GatewayClient connection: [{0}] (with Hashcode={1}) " +
                                    "\nis not the same as the caller: [{2}] (with Hashcode={3}). " +
                                    "\nNot added: {{\n   {4}\n}}",
                                        currentGatewayClientHubCon, currentGatewayClientHubCon.GetHashCode(), gatewayHubConnection, gatewayHubConnection.GetHashCode(), string.Join(",\n   ", request.Added.Select(c => "[" + c + "]")));
                                addCons = false;
                            }
                            else
                            {
                                addCons = true;
                            }
                        }
                        else
                        {
                            addCons = true;
                        }

                        if (addCons)
                        {
                            addedConnections = new List<RpcHubConnection>();

                            foreach (var c in request.Added)
                            {
                                if (m_refCount == 0)
                                    return;

                                // An entry is skipped only when the existing one came through this
                                // same gateway and IncomingConnectionIsNewer returns false for the
                                // two sequence/time pairs. When the existing entry came through a
                                // different gateway, the incoming one replaces it without any
                                // sequence comparison.
                                if (this.m_connectionsByHostId.TryGetValue(c.HostId, out RpcHubConnection existingRpcHubConnection)
                                    && gwRConUri == existingRpcHubConnection.RequestUri
                                    && !IncomingConnectionIsNewer(c.HostId, existingRpcHubConnection.ConnectSequence, existingRpcHubConnection.ConnectTime, c.ConnectSequence, c.ConnectTime))
                                {
                                    var notAddedContext = new TC(m_tcms, 4987, nameof(UpdateVirtualConnections), sourceFile);
                                    notAddedContext.Add("*Event");
                                    Tracing.Log.Hub.TraceWarning(notAddedContext, "RpcHubClient.UpdateVirtualConnections - Not adding [HostId '{0}', GatewayId='{1}', ConnectSequence={2}, ConnectTime={3}] " +
                                        "because existing connection [{4}] is newer", c.HostId, c.ConnectionId, c.ConnectSequence.ToString(CultureInfo.InvariantCulture), c.ConnectTime.ToString(CultureInfo.InvariantCulture), existingRpcHubConnection);
                                    continue;
                                }

                                // Each virtual connection gets its own transport over the
                                // gateway's connection, with its header initialised from the
                                // virtual connection id.
                                var vt = new RpcVirtualTransport(gwCon);
                                vt.InitHeader(c.ConnectionId);

                                // A missing RpcHubVersion is treated as 1.0, and "2.3" parses to
                                // 2.3. A non-numeric string throws into the outer catch, leaving
                                // earlier entries of this request applied but with no snapshot or
                                // events.
                                var hubVersion = new Version(c.RpcHubVersion ?? "1.0");
                                // Only client-side connections to hubs at or above
                                // s_youngVirtualConnectionFlagVersion get the replacement flag.
                                // The OR keeps the other flag bits, and the deferred callback
                                // clears just this bit after Constants.TimeSpanTenSeconds, so the
                                // flag is a temporary window.
                                if (isClient && hubVersion >= s_youngVirtualConnectionFlagVersion)
                                {
                                    vt.GatewayFlags = vt.GatewayFlags | Constants.VirtualConnectionFlag.AllowNewClientConnectForReplacement;
                                    StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(Constants.TimeSpanTenSeconds,
                                        state =>
                                        {
                                            vt.GatewayFlags = vt.GatewayFlags & ~Constants.VirtualConnectionFlag.AllowNewClientConnectForReplacement;
                                        });
                                }

                                // The connection inherits BytesEnabled from the gateway connection
                                // and uses the gateway-assigned ConnectionId as its own id.
                                var conn = new RpcConnection(rpcOwner, gwCon.BytesEnabled, isClient, c.ConnectionId, vt);

                                // Connection properties are wrapped only when present; otherwise
                                // the hub connection gets null. ConnectSequence and ConnectTime
                                // are stored for later newer-than checks.
                                var rpcHubCon = new RpcHubConnection(hubVersion, this, conn, c.HostId, gwRConUri,
                                    c.ConnectionProperties != null ? new DynamicProperties(c.ConnectionProperties) : null,
                                    c.ConnectSequence, c.ConnectTime);

                                // Tag links the RpcConnection back to its hub connection. The
                                // removal of the old id during replacement depends on this link.
                                conn.Tag = rpcHubCon;
                                Tracing.Log.Hub.TraceInformation(new TC(m_tcms, 5034, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - Add [{0}]", rpcHubCon);

                                // Both branches raise OnConnected before registering the
                                // connection in rpcOwner.m_connections. They differ only in the
                                // event-args type chosen by isClient.
                                if (isClient)
                                {
                                    var @event = new RpcClientConnectedEventArgs(conn);
                                    conn.OnConnected(@event);

                                    rpcOwner.m_connections.TryAdd(conn.ConnectionId, conn);
                                }
                                else
                                {
                                    var @event = new RpcServerConnectedEventArgs(conn);
                                    conn.OnConnected(@event);

                                    rpcOwner.m_connections.TryAdd(conn.ConnectionId, conn);
                                }

                                // Replacement path: mark the old entry replaced, start its
                                // disconnect off the lock, drop its id from the Rpc table, then
                                // overwrite the map slot for this HostId.
                                if (existingRpcHubConnection != null)
                                {
                                    if (m_refCount == 0)
                                        return;

                                    // The revision passed here is taken before this addition
                                    // increments m_connectionsRevision.
                                    existingRpcHubConnection.MarkAsReplaced(rpcHubCon, m_connectionsRevision);

                                    var replacingContext = new TC(m_tcms, 5055, nameof(UpdateVirtualConnections), sourceFile);
                                    replacingContext.Add("*Event");
                                    Tracing.Log.Hub.TraceWarning(replacingContext, "RpcHubClient.UpdateVirtualConnections - Add [HostId '{0}', GatewayId='{1}', ConnectSequence={2}, ConnectTime={3}] replacing existing connection: [{4}]",
                                         c.HostId, c.ConnectionId, c.ConnectSequence.ToString(CultureInfo.InvariantCulture), c.ConnectTime.ToString(CultureInfo.InvariantCulture), existingRpcHubConnection);

                                    // Important to Task.Run so we don't deadlock.  InternalDisconnectedAsync does a lot of stuff, including holding the TransportLock while 
                                    // raising the Closed event, thus calling us back, and we're holing the lock for m_connectionsByHostId to order changes with our upper-level apps.
                                    _ = Task.Run(() =>
                                    {
                                        return existingRpcHubConnection.Connection.InternalDisconnectedAsync(DisconnectedReason.VirtualConnectionReplaced, null, null);
                                    });

                                    // Remove existing connection here as the VirtualConn is already closing, and during Close it will try to reach into RpcConnection.Tag, but Tag will be this here existing/old connection
                                    if (!rpcOwner.m_connections.TryRemove(existingRpcHubConnection.ConnectionId, out var removedConn))
                                    {
                                        // The missing-id case is only traced. The map slot is
                                        // still overwritten with the new connection.
                                        if (m_refCount == 0)
                                            return;

                                        var unexpectedContext = new TC(m_tcms, 5069, nameof(UpdateVirtualConnections), sourceFile);
                                        unexpectedContext.Add("*Event");
                                        Tracing.Log.Hub.TraceWarning(unexpectedContext, "RpcHubClient.UpdateVirtualConnections - Add: UNEXPECTED [HostId '{0}', GatewayId='{1}', ConnectSequence={2}, ConnectTime={3}] was not found in Rpc collection",
                                        c.HostId, c.ConnectionId, c.ConnectSequence.ToString(CultureInfo.InvariantCulture), c.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                    }

                                    // Now bump server instance.  NOTE: This does not assume just 1 connect or disconnect per instance / sequence number,
                                    // we're really just saying the new connect was newer.  There could be a bunch of connections for the same instance that
                                    // all interleaved and then some exit unceremoniously in a different order then they got in.
                                    m_connectionsByHostId[c.HostId] = rpcHubCon;
                                }
                                else
                                {
                                    // With no existing entry, the new connection takes a fresh
                                    // slot for its HostId.
                                    m_connectionsByHostId.TryAdd(c.HostId, rpcHubCon);
                                }

                                // The revision rises once per added connection; removals never
                                // change it. Example: a request that adds two connections and
                                // removes three raises it by 2.
                                m_connectionsRevision++;

                                addedConnections.Add(rpcHubCon);
                            }
                        }
                    }

                    // The snapshot is rebuilt once per request from the map's values after both
                    // phases. Swapping it with Interlocked.Exchange replaces the published
                    // collection instead of changing it in place.
                    Interlocked.Exchange(ref m_connections, this.m_connectionsByHostId.Select(i => i.Value).EnumerableToVector());

                    // The events are raised while the lock is still held, removals before
                    // additions, and each carries request.Revision. An empty list raises nothing.
                    if (removedConnections != null && removedConnections.Count > 0)
                        OnVirtualConnectionsRemoved(new RpcHubVirtualConnectionsRemovedEventArgs(removedConnections, request.Revision));
                    if (addedConnections != null && addedConnections.Count > 0)
                        OnVirtualConnectionsAdded(new RpcHubVirtualConnectionsAddedEventArgs(addedConnections, request.Revision));
                }
            }
            catch (Exception ex)
            {
                // Errors are traced only while not disposed. The exit trace in finally always
                // runs.
                if (!IsDisposed)
                    Tracing.Log.Hub.TraceError(new TC(m_tcms, 5109, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - From: [{0}]. Error: {1}", gatewayHubConnection, ex);
            }
            finally
            {
                Tracing.Log.Hub.TraceExit(new TC(m_tcms, 5116, nameof(UpdateVirtualConnections), sourceFile), "RpcHubClient.UpdateVirtualConnections - From: [{0}]", gatewayHubConnection);
            }
        }

        /// <summary>
        /// Handles a gateway report that the target server for a virtual connection is no longer
        /// reachable. FailVirtualConnection receives the id and a factory that builds the exception
        /// from the matching hub connection, or null when none exists, in which case the message
        /// falls back to the raw ConnectionId.
        /// </summary>
        private void GatewayForwardFailed(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayForwardFailedRequest request)
        {
            const string sourceFile = @"C:\tc\work\b56718ccd5b5dc49\libs\csharp\websocket\src\hub\RpcHubClient.cs";

            using (Tracing.Log.Hub.TraceEntryExit(new TC(m_tcms, 5140, nameof(GatewayForwardFailed), sourceFile), "RpcHubClient.GatewayForwardFailed - From: [{0}]", gatewayHubConnection))
            {
                try
                {
                    FailVirtualConnection(rpcOwner, request.ConnectionId,
                        rpcHubConnection => new RpcGatewayForwardTargetNotFoundException(string.Format(CultureInfo.CurrentCulture,
                        "Gateway [HostId=\"{0}\", ConnectionId=\"{1}\"] is no longer connected to the requested target Server for: [{2}]",
                            gatewayHubConnection.HostId, gatewayHubConnection.ConnectionId, rpcHubConnection != null ? rpcHubConnection.ToShortString() : "ConnectionId=\"" + request.ConnectionId + "\"")));
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                        Tracing.Log.Hub.TraceError(new TC(m_tcms, 5155, nameof(GatewayForwardFailed), sourceFile), "RpcHubClient.GatewayForwardFailed - From: [{0}]. Error: {1}", gatewayHubConnection, ex);
                }
            }
        }

        /// <summary>
        /// Has the same shape as GatewayForwardFailed, but for a dispatch to an InterGateway that
        /// has no matching remote virtual connection. The message uses the full ToString of both
        /// connections rather than the short form.
        /// </summary>
        private void GatewayDispatchFailed(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayDispatchFailedRequest request)
        {
            const string sourceFile = @"C:\tc\work\b56718ccd5b5dc49\libs\csharp\websocket\src\hub\RpcHubClient.cs";

            using (Tracing.Log.Hub.TraceEntryExit(new TC(m_tcms, 5175, nameof(GatewayDispatchFailed), sourceFile), "RpcHubClient.GatewayDispatchFailed - From: [{0}]", gatewayHubConnection))
            {
                try
                {
                    FailVirtualConnection(rpcOwner, request.ConnectionId,
                        rpcHubConnection => new RpcGatewayDispatchDestinationNotFoundException(string.Format(CultureInfo.CurrentCulture,
                        "Gateway for: [{0}] successfully contacted the requested InterGateway, but there's no corresponding remote virtual connection for: [{1}]",
                            gatewayHubConnection, rpcHubConnection != null ? rpcHubConnection.ToString() : "ConnectionId=\"" + request.ConnectionId + "\"")));
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                        Tracing.Log.Hub.TraceError(new TC(m_tcms, 5189, nameof(GatewayDispatchFailed), sourceFile), "RpcHubClient.GatewayDispatchFailed - From: [{0}]. Error: {1}", gatewayHubConnection, ex);
                }
            }
        }

        /// <summary>
        /// Chooses where the client should reconnect, records that choice, then disconnects the
        /// calling gateway connection with the Rebalancing reason. All failures, including a null
        /// request, end in the catch below and are traced rather than thrown.
        /// </summary>
        private void Rebalance(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayClientRebalanceRequest request)
        {
            const string sourceFile = @"C:\tc\work\b56718ccd5b5dc49\libs\csharp\websocket\src\hub\RpcHubClient.cs";

            try
            {
                if (request == null)
                    throw new ArgumentNullException(nameof(request));

                Uri suggestedServerUri;
                // A delegate in the client options replaces the built-in lookup and receives the
                // same three arguments.
                if (m_clientOptions.GetRebalanceSuggestedServerUrl != null)
                {
                    try
                    {
                        suggestedServerUri = m_clientOptions.GetRebalanceSuggestedServerUrl(m_serversList, request.SuggestedServer, request.Properties);
                    }
                    catch (Exception ex)
                    {
                        suggestedServerUri = null;
                        if (!IsDisposed)
                            Tracing.Log.Hub.TraceError(new TC(m_tcms, 5230, nameof(Rebalance), sourceFile), "RpcHubClient.Rebalance - From: [{0}]. GetRebalanceSuggestedServerUrl failed with: {1}", gatewayHubConnection, ex);
                        // When the options delegate throws, the method returns before
                        // disconnecting, so the gateway connection stays open. A null result from
                        // the delegate still leads to the disconnect.
                        return;
                    }
                }
                else
                {
                    suggestedServerUri = GetRebalanceSuggestedServerUrl(m_serversList, request.SuggestedServer, request.Properties);
                }

                // Only a non-null URI is stored, and the stored record is swapped atomically. A
                // null result leaves any earlier suggestion in m_suggestedServer unchanged.
                if (suggestedServerUri != null)
                {
                    Interlocked.Exchange(ref m_suggestedServer, new RpcHubUriInfo()
                    {
                        HostId = request.SuggestedServer,
                        Uri = suggestedServerUri
                    });

                    var traceContext = new TC(m_tcms, 5248, nameof(Rebalance), sourceFile);
                    traceContext.Add("*Event");
                    traceContext.Add("EventName", "RebalanceReceived");
                    // The request properties are added to the trace only when present, with each
                    // value flattened through ToString into string pairs.
                    traceContext.Add((TC t) => { if (request.Properties != null) t.Add(request.Properties.Select(i => new KeyValuePair<string, string>(i.Key, i.Value.ToString()))); });
                    Tracing.Log.Hub.TraceInformation(traceContext,
                        "RpcHubClient.Rebalance - SuggestedServer: [HostId='{0}', Uri={1}] Disconnecting: [{2}]",
                            request.SuggestedServer, suggestedServerUri, gatewayHubConnection);
                }
                else
                {
                    var traceContext = new TC(m_tcms, 5266, nameof(Rebalance), sourceFile);
                    traceContext.Add("*Event");
                    traceContext.Add("EventName", "RebalanceReceived");
                    traceContext.Add((TC t) => { if (request.Properties != null) t.Add(request.Properties.Select(i => new KeyValuePair<string, string>(i.Key, i.Value.ToString()))); });
                    Tracing.Log.Hub.TraceInformation(traceContext,
                        "RpcHubClient.Rebalance - SuggestedServer: null, Disconnecting: [{0}]", gatewayHubConnection);
                }

                // Example: gateway host "gw1" with SuggestedServer "srvB" gives "Rebalancing from:
                // 'gw1' to: 'srvB'". A null SuggestedServer concatenates as an empty string.
                var reason = "Rebalancing from: '" + gatewayHubConnection.HostId + "' to: '" + request.SuggestedServer + "'";
                // The call blocks until DisconnectAsync finishes, bounded by
                // m_clientOptions.SendTimeout. An exception from it reaches the catch below.
                gatewayHubConnection.Connection.DisconnectAsync(DisconnectedReason.Rebalancing, m_clientOptions.SendTimeout, reason).ConfigureAwait(false).GetAwaiter().GetResult(); //GetAwaiter().GetResult() is odd for Rebalance on a Rpc*EdgeCase Connection, but Task itself already does Task.Run, plus we're not in Sync Context.  So, simplest safe solution?
            }
            catch (Exception ex)
            {
                if (!IsDisposed)
                    Tracing.Log.Hub.TraceError(new TC(m_tcms, 5297, nameof(Rebalance), sourceFile), "RpcHubClient.Rebalance - From: [{0}]. Error: {1}", gatewayHubConnection, ex);
            }
        }

        /// <summary>
        /// Without a servers list, this resolves the URI from the "RemoteUri" property or else from
        /// the host id itself. With a list, it uses a plain lookup by host id.
        /// </summary>
        private static Uri GetRebalanceSuggestedServerUrl(IReadOnlyDictionary<string, Uri> serversList, string suggestedServer, DynamicProperties properties)
        {
            if (serversList == null)
            {
                // A null properties value skips the "RemoteUri" lookup and falls back to the
                // suggested host id.
                var value = properties?.GetValueOrDefault<string>("RemoteUri", true) ?? suggestedServer;
                if (value != null)
                {
                    try
                    {
                        return new Uri(value);
                    }
                    catch
                    {
                    }
                }

                return null;
            }

            // With a list, the properties are ignored, and an unknown host id leaves u at its
            // default, so null is returned.
            serversList.TryGetValue(suggestedServer, out var u);
            return u;
        }
        #endregion
        #endregion implement RpcHubClient
    }
    #endregion RpcHubClient
}
