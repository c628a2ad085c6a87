/*
 * Carries an incoming HTTP connection request to accept handlers, who can attach data to it with
 * Accept.
 */
using Obrotro.Networking.WebSocket.Core;

namespace Obrotro.Networking.WebSocket.Rpc
{
    public class RpcServerAcceptConnectionEventArgs : AcceptConnectionEventArgs
    {
        public RpcServerAcceptConnectionEventArgs(IHttpListenerContext httpListenerContext) : base(httpListenerContext) {}

        public string ConnectionId { get; internal set; }

        public object AcceptData { get; private set; }

        /// <summary>
        /// AcceptData stays null until Accept is called; a later call replaces earlier data.
        /// </summary>
        public void Accept(object acceptData)
            => AcceptData = acceptData;
    }
}
