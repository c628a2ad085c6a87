using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub
{
    /// <summary>
    /// Base class for creating an RPC hub client.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    /// <seealso cref="IHaveRpcRequestReplyInspectors"/>
    /// <seealso cref="IRpcRequestOutInspector"/>
    /// <seealso cref="IRpcRequestInInspector"/>
    /// <seealso cref="IRpcReplyOutInspector"/>
    /// <seealso cref="IRpcReplyInInspector"/>
    /// <seealso cref="RpcClient"/>
    public partial class RpcHubClient
    {
        /// <summary>
        /// Gets or sets an <see cref="IRpcRequestOutInspector"/> implementation to be
        /// called when an RPC request is transmitted.
        /// <br/>
        /// This inspector is as a child of the <see cref="HubClient"/>'s <see cref="RpcClient"/>
        /// and thus all the services related with this RPC hub client will share this
        /// inspector.
        /// </summary>
        /// <value>Inspector for outgoing RPC requests.</value>
        public IRpcRequestOutInspector ClientRequestOutInspector
        {
            // The client-level inspector lives on m_rpcClient, so every service using this hub
            // client sees the same instance.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcClient.RequestOutInspector; }
            // Assigning replaces the inspector on the shared RpcClient for all related services.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcClient.RequestOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcRequestInInspector"/> implementation to be
        /// called when an RPC request is received.
        /// <br/>
        /// This inspector is as a child of the <see cref="HubClient"/>'s <see cref="RpcClient"/>
        /// and thus all the services related with this RPC hub client will share this
        /// inspector.
        /// </summary>
        /// <value>Inspector for incoming RPC requests.</value>
        public IRpcRequestInInspector ClientRequestInInspector
        {
            // This getter reads the shared inspector from the internal RpcClient.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcClient.RequestInInspector; }
            // Assigning replaces the incoming-request inspector for every service on this client.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcClient.RequestInInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcReplyOutInspector"/> implementation to be
        /// called when an RPC reply is transmitted.
        /// <br/>
        /// This inspector is as a child of the <see cref="HubClient"/>'s <see cref="RpcClient"/>
        /// and thus all the services related with this RPC hub client will share this
        /// inspector.
        /// </summary>
        /// <value>Inspector for outgoing RPC replies.</value>
        public IRpcReplyOutInspector ClientReplyOutInspector
        {
            // This getter reads the shared inspector from the internal RpcClient.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcClient.ReplyOutInspector; }
            // Assigning replaces the outgoing-reply inspector for every service on this client.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcClient.ReplyOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcReplyInInspector"/> implementation to be
        /// called when an RPC reply is received.
        /// <br/>
        /// This inspector is as a child of the <see cref="HubClient"/>'s <see cref="RpcClient"/>
        /// and thus all the services related with this RPC hub client will share this
        /// inspector.
        /// </summary>
        /// <value>Inspector for incoming RPC replies.</value>
        public IRpcReplyInInspector ClientReplyInInspector
        {
            // This getter reads the shared inspector from the internal RpcClient.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcClient.ReplyInInspector; }
            // Assigning replaces the incoming-reply inspector for every service on this client.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcClient.ReplyInInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcRequestOutInspector"/> implementation to be
        /// called when an RPC request is transmitted.
        /// <br/>
        /// Inspectors added to this property will be used as a child of the 
        /// <see cref="RpcClient"/>.
        /// </summary>
        /// <value>Composite inspector for outgoing RPC requests.</value>
        public virtual IRpcRequestOutInspector RequestOutInspector
        {
            // By default this forwards to ClientRequestOutInspector. Overrides can redirect it
            // without touching the shared client inspector.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ClientRequestOutInspector; }
            // Unless overridden, setting this sets the shared inspector on the internal RpcClient.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ClientRequestOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcRequestInInspector"/> implementation to be
        /// called when an RPC request is received.
        /// <br/>
        /// Inspectors added to this property will be used as a child of the 
        /// <see cref="RpcClient"/>.
        /// </summary>
        /// <value>Composite inspector for incoming RPC requests.</value>
        public virtual IRpcRequestInInspector RequestInInspector
        {
            // By default this forwards to ClientRequestInInspector and shares its storage.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ClientRequestInInspector; }
            // Unless overridden, setting this sets the shared inspector.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ClientRequestInInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcReplyOutInspector"/> implementation to be
        /// called when an RPC reply is transmitted.
        /// <br/>
        /// Inspectors added to this property will be used as a child of the 
        /// <see cref="RpcClient"/>.
        /// </summary>
        /// <value>Composite inspector for outgoing RPC replies.</value>
        public virtual IRpcReplyOutInspector ReplyOutInspector
        {
            // By default this forwards to ClientReplyOutInspector and shares its storage.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ClientReplyOutInspector; }
            // Unless overridden, setting this sets the shared inspector.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ClientReplyOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="IRpcReplyInInspector"/> implementation to be
        /// called when an RPC reply is received.
        /// <br/>
        /// Inspectors added to this property will be used as a child of the 
        /// <see cref="RpcClient"/>.
        /// </summary>
        /// <value>Composite inspector for incoming RPC replies.</value>
        public virtual IRpcReplyInInspector ReplyInInspector
        {
            // By default this forwards to ClientReplyInInspector and shares its storage.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ClientReplyInInspector; }
            // Unless overridden, setting this sets the shared inspector.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ClientReplyInInspector = value; }
        }

        /// <summary>
        /// Generates the TC string that will be used for tracing purposes.
        /// </summary>
        /// <returns>The TC string to be used for tracing purposes.</returns>
        protected virtual string BuildTcms()
        {
            // Rebuilding from m_tcms on each call means repeated calls never stack HostId entries.
            // The current context is copied into a dictionary so that HostId can be set as one
            // keyed entry.
            var tc = new TC(default(TC.Empty), m_tcms);
            var dictionary = tc.ToMetadataDictionary();
            // The indexer overwrites any HostId already carried in m_tcms, so the result always
            // holds this client's m_hostId and never an older value.
            dictionary["HostId"] = m_hostId;
            // The TC is cleared before the dictionary is added back, so each key, HostId included,
            // appears once in the returned metadata.
            return tc.Clear().Add(dictionary, true).ToMetadata();
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> to notify that the client is hooking
        /// a connection to the specified server.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientConnectingAsync(RpcHubClientConnectingEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientConnectingAsync"))
            {
                // The delegate is copied into a local first, so an unsubscribe on another thread
                // between the null check and the call cannot leave a null to invoke.
                var handler = this.ClientConnectingAsync;
                if (handler != null)
                {
                    // A failing subscriber is logged and swallowed, so the connect sequence goes
                    // on regardless of handler errors.
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // Errors raised after disposal are dropped without a trace, because
                        // handlers failing during teardown are expected noise.
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnClientConnectingAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> to notify that the client is hooking
        /// a connection, and that this attempt has failed.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientConnectingFailedAsync(RpcHubClientConnectingFailedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientConnectingFailedAsync"))
            {
                // The local copy protects against a concurrent unsubscribe, as in the other event
                // raisers.
                var handler = this.ClientConnectingFailedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // As on connect, handler errors are logged only while the client is not
                        // disposed, and never rethrown.
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnClientConnectingFailedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> to notify that the client's connection attempt with
        /// an RpcHubServer has been accepted.
        /// This means that the physical websocket connection is properly authenticated and admitted
        /// in that point in time by this client RpcHubServer, although it will immediately dispatched
        /// a <see cref="RpcHubPing"/> to that server for determining the actual physical latency between
        /// this client and that server.
        /// <br/>
        /// For getting confirmation about the real physical latency of the connection, subscribe to
        /// the <see cref="ClientConnectedAsync"/> event, which will be fired immediately after the physical
        /// latency has been determined.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientConnectionAcceptedAsync(RpcHubClientConnectionAcceptedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientConnectionAcceptedAsync"))
            {
                // The local copy protects against a concurrent unsubscribe between the check and
                // the call.
                var handler = this.ClientConnectionAcceptedAsync;
                if (handler != null)
                {
                    try
                    {
                        // This event fires before the ping latency is known. ClientConnectedAsync
                        // follows once it has been measured.
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnClientConnectionAcceptedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> to notify that a connection with an
        /// RpcHubServer has been established.
        /// <br/>
        /// <strong>NOTE:</strong>
        /// This event is triggered after the actual latency between this client and that
        /// server has been estimated.
        /// <br/>
        /// For more information regarding when exactly this event is triggered after the
        /// connection establishment, check the <see cref="PingResponseDelayThreshold"/> property.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientConnectedAsync(RpcHubClientConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientConnectedAsync"))
            {
                // The full connection list is logged only up to 100 entries to bound the size of
                // one trace line. Above that, only the connection that just connected is printed.
                if (this.m_connections.Length <= 100)
                {
                    // The connection that raised the event is marked "*[" and the others " [".
                    // With three connections where the second is new, the body reads " [a],\n
                    // *[b],\n   [c]".
                    Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.OnClientConnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}",
                        m_connections.Length,
                        (m_connections.Length == 0) ? "{ }" : "\n{\n  " +
                        String.Join(",\n  ", m_connections.Select(c => (eventArgs.Connection == c ? "*[" : " [") + c + "]")) +
                        "\n}",
                        eventArgs.ConnectionsRevision);
                }
                else
                {
                    // The doubled braces are format escapes and print as literal "{" and "}". Only
                    // the connection that raised the event is shown.
                    Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.OnClientConnectedAsync - {0} Connection(s): \n{{\n  *[{1}]\n   . . .\n}} ConnectionsRevision={2}",
                        m_connections.Length,
                        eventArgs.Connection,
                        eventArgs.ConnectionsRevision);
                }
                // The handler runs only after the trace above, so the log shows the connection
                // list as it was when subscribers were notified.
                var handler = this.ClientConnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnClientConnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> to notify that a connection with an
        /// RpcHubServer has been physically disconnected.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientDisconnectedAsync(RpcHubClientDisconnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientDisconnectedAsync - [{0}]", eventArgs.Connection))
            {
                // The same 100-entry cap as on connect keeps disconnect traces bounded. No
                // connection is marked, because the one that left is no longer in the list.
                if (this.m_connections.Length <= 100)
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.OnClientDisconnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}",
                        m_connections.Length,
                        (m_connections.Length == 0) ? "{ }" : "\n{\n   " +
                        string.Join(",\n   ", m_connections.Select(c => "[" + c + "]")) +
                        "\n}",
                        eventArgs.ConnectionsRevision);
                }
                else
                {
                    // The doubled braces print a literal "{ . . . }" in place of the elided list.
                    Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.OnClientDisconnectedAsync - {0} Connection(s): {{ . . . }} ConnectionsRevision={1}",
                        m_connections.Length,
                        eventArgs.ConnectionsRevision);
                }

                // The local copy protects against a concurrent unsubscribe, as above.
                var handler = this.ClientDisconnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnClientDisconnectedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> when a two-way (request/reply) properties
        /// message has been received.
        /// </summary>
        /// <param name="from">The <see cref="RpcHubConnection"/> from which this message has been received.</param>
        /// <param name="properties">The received properties.</param>
        /// <param name="scenario">The state representation of the properties received.</param>
        /// <returns>A task which when awaited,it will return (<see cref="DynamicProperties"/>) either
        /// <c>null</c> when event not handled,or a new <see cref="DynamicProperties"/> instance containing
        /// the reply.</returns>
        protected virtual async Task<DynamicProperties> OnClientPropertiesReceivedAsync(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientPropertiesReceivedAsync"))
            {
                // This method has no try/catch, unlike the other raisers, so a subscriber
                // exception propagates to the caller of this two-way path.
                var handler = this.ClientPropertiesReceivedAsync;
                if (handler != null)
                {
                    RpcHubClientPropertiesReceivedEventArgs eventArgs = new RpcHubClientPropertiesReceivedEventArgs(from, properties, scenario, false);
                    await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    // The reply is whatever the subscribers left in Response. It may be null if
                    // none of them set it.
                    return eventArgs.Response;
                }
                // A null return with no subscribers signals that the properties were not handled.
                return null;
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> when a one-way properties
        /// message has been received.
        /// </summary>
        /// <param name="from">The <see cref="RpcHubConnection"/> from which this message has been received.</param>
        /// <param name="properties">The received properties.</param>
        /// <param name="scenario">The state representation of the properties received.</param>
        /// <returns>A task that completes when the properties have been received..</returns>
        protected virtual async Task OnPropertiesReceivedOneWayAsync(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnPropertiesReceivedOneWayAsync"))
            {
                // The one-way path raises the same ClientPropertiesReceivedAsync event as the
                // two-way path, so subscribers cannot tell the two apart by event alone.
                var handler = this.ClientPropertiesReceivedAsync;
                if (handler != null)
                {
                    // There is no reply to carry an error on the one-way path, so exceptions are
                    // logged and swallowed here.
                    try
                    {
                        RpcHubClientPropertiesReceivedEventArgs eventArgs = new RpcHubClientPropertiesReceivedEventArgs(from, properties, scenario, false);
                        // Any Response a subscriber sets here is discarded, because the one-way
                        // path returns nothing.
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnPropertiesReceivedOneWayAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> when a new <see cref="RpcHubServerDefinition"/> list has
        /// been received in this <see cref="HubClient"/>.
        /// The list contains updated information of all available servers(except this one) whichare available
        /// in the network at that particular point in time.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnServersListReceivedAsync(RpcHubServersListReceivedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnServersListReceivedAsync"))
            {
                // The local copy protects against a concurrent unsubscribe.
                var handler = this.ServersListReceivedAsync;
                if (handler != null)
                {
                    // Errors in list handlers are swallowed so that a bad subscriber cannot
                    // disrupt processing of later server lists.
                    try
                    {
                        await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnServersListReceivedAsync - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the <see cref="RpcHubClient"/> allowing last minute properties to be sent
        /// prior a disconnect request is send to the server.
        /// </summary>
        /// <param name="from">The <see cref="RpcHubConnection"/> from which this message has been received.</param>
        /// <param name="properties">The properties that will be sent with the disconnect request.</param>
        /// <returns>A task that when awaited will return after this event has been handled.</returns>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual async Task OnClientPreDisconnectAsync(RpcHubConnection from, DynamicProperties properties)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnClientPreDisconnectAsync"))
            {
                // Subscribers may add entries to the properties before they are sent with the
                // disconnect request.
                var handler = this.ClientPreDisconnectAsync;
                if (handler != null)
                {
                    RpcHubClientPreDisconnectEventArgs eventArgs = new RpcHubClientPreDisconnectEventArgs(
                        from, properties);

                    // This call has no try/catch, so a handler exception propagates to whoever is
                    // running the disconnect.
                    await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Gets the RPC client owner.
        /// </summary>
        /// <value>The owner.</value>
        protected virtual RpcClient Owner
        {
            get
            {
                // This returns the same instance that backs the Client inspector properties.
                return m_rpcClient;
            }
        }

        /// <summary>
        /// Implements a callback mechanism used from clients that are trying to roundtrip
        /// with each other.  This method will be called on every roundtrip that is used
        /// to calculate latency.  This is a method that can be used for debugging/troubleshooting
        /// purposes.
        /// </summary>
        /// <param name="rpcHubRoundtripArgs"><see cref="IRpcHubRoundtripArgs"/>.</param>
        /// <param name="localElapsed">The local elapsed time that this request was executing on this
        /// host (did not go through the network or another remote machine).</param>
        /// <param name="remoteElapsed">The remote elapsed time that this request was executing on one ore
        /// more machines that were different than this host.</param>
        /// <param name="sendLatency">The time that the messsage spend on the local machine for being sent.</param>
        /// <param name="networkLatency">The hop time for the message to reach the final destination.</param>
        /// <param name="dispatchLatency">The time that the message spend on the destination machine prior dispatching.</param>
        /// <param name="totalLatency">The total time since the message left the original destination until it returned there.</param>
        protected internal virtual void OnRpcRoundtrip(IRpcHubRoundtripArgs rpcHubRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
        {
            // ConnectionId is added to a fresh TC built from m_tcms, so the shared context is not
            // changed by this trace.
            Log.Rpc.TraceInformation(new TC(m_tcms).Add("ConnectionId", rpcHubRoundtripArgs.Connection.ConnectionId), 
                "RpcHubClient.OnRpcRoundtrip - [MessageId='{0}', ServiceId='{1}', OperationId='{2}', Local={3:0.00}, Remote={4:0.00}, SL={5:0.00}, NL={6:0.00}, DL={7:0.00}, TL={8:0.00}, HostId='{9}']",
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
        /// Creates a new instance of the <see cref="RpcHubClient"/>'s internal
        /// <see cref="RpcClient"/>.
        /// <br/>
        /// This method provides the RpcHubClient with a mechanism to bind/unbind an
        /// RpcClient which will be used in almost all it's communication communication
        /// you expose per network instance.
        /// </summary>
        /// <returns>The new instance of RpcClient.</returns>
        protected virtual RpcClient CreateInternalRpcClient()
        {
            // The gateway flag alone selects the concrete RpcClient type. Both types receive this
            // hub client and the same m_rpcOptions.
            return this.m_isGatewayClient ? (RpcClient)new GatewayRpcClient(this, m_rpcOptions) : new InternalRpcClient(this, this.m_rpcOptions);
        }

        /// <summary>
        /// Invoked when a set of new <see cref="RpcHubVirtualConnection"/> have enlisted themselves
        /// with a <see cref="RpcHubConnection"/>.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        protected virtual void OnVirtualConnectionsAdded(RpcHubVirtualConnectionsAddedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsAdded"))
            {
                // The local copy protects against a concurrent unsubscribe.
                var handler = this.VirtualConnectionsAdded;
                if (handler != null)
                {
                    try
                    {
                        // Virtual connection events are raised synchronously on the calling
                        // thread, unlike the async events above.
                        handler(this, eventArgs);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsAdded - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when a set of new <see cref="RpcHubVirtualConnection"/> have withdrawn themselves
        /// from a <see cref="RpcHubConnection"/>.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        protected virtual void OnVirtualConnectionsRemoved(RpcHubVirtualConnectionsRemovedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsRemoved"))
            {
                // The local copy protects against a concurrent unsubscribe.
                var handler = this.VirtualConnectionsRemoved;
                if (handler != null)
                {
                    try
                    {
                        // This is a synchronous raise, with the same swallow-and-log handling as
                        // for added virtual connections.
                        handler(this, eventArgs);
                    }
                    catch (Exception e)
                    {
                        if (!this.IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsRemoved - Error: {0}", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Can be overriden by the hub client so that it can convert exceptions into
        /// a result object that can be returned back to the caller
        /// </summary>
        /// <param name="rpcHubConnection">The connection conext in which the exception occured</param>
        /// <param name="exception">The exception object</param>
        /// <returns>A result object that can be sent back to the caller</returns>
        protected virtual object ConvertExceptionToResult(RpcHubConnection rpcHubConnection, Exception exception)
        {
            // The hub connection is unwrapped to its underlying Connection before the call is
            // delegated to the internal RpcClient.
            return this.m_rpcClient.InternalConvertExceptionToResult(rpcHubConnection.Connection, exception);
        }

        /// <summary>
        /// Can be overriden by the hub client so that it can convert result objects into
        /// a proper exception that will be thrown at the caller.
        /// </summary>
        /// <param name="rpcHubConnection">The connection conext in which the result was received</param>
        /// <param name="requestInfo">An identifier of the request that generated the reply</param>
        /// <param name="result">The result object</param>
        /// <returns>The new exception that the caller will receive</returns>
        protected virtual Exception ConvertResultToException(RpcHubConnection rpcHubConnection, IRpcRequestInfo requestInfo, object result)
        {
            // The call is delegated to the internal RpcClient in the same way, using the
            // underlying Connection and the request info.
            return this.m_rpcClient.InternalConvertResultToException(rpcHubConnection.Connection, requestInfo, result);
        }

        /// <summary>
        /// Fired by the base layers when there is a bytes array received on a particular connection.  The method
        /// allows derived classes to process the bytes as they wish, i.e. format data by performing a
        /// type dispatching operation or pass it on to other sub systems for handling.
        /// </summary>
        /// <param name="rpcHubConnection">The <see cref="RpcHubConnection"/> on which the bytes were received.</param>
        /// <param name="stream">A stream containing the bytes that were received on the connection.</param>
        protected internal virtual void OnBytesReceived(RpcHubConnection rpcHubConnection, Stream stream)
        {
            // The local copy protects against a concurrent unsubscribe.
            var handler = this.BytesReceived;
            if (handler != null)
            {
                // Handlers run synchronously on the receive path and get the stream itself, so
                // they must read it before returning. A handler error is logged and swallowed.
                try { handler(this, new RpcHubBytesReceivedEventArgs(rpcHubConnection, stream)); }
                catch (Exception e)
                {
                    // After disposal, handler errors from bytes still in flight are dropped
                    // silently.
                    if (!this.IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnBytesReceived - Error: {0}", e);
                    }
                }
            }
        }
    }
}
