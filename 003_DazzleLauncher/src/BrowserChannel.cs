using System;
using System.IO;
using System.Threading.Tasks;
using BrowserLauncher.WorkspaceBrowser;
using BrowserLauncherHelper;
using Dazzle.BrowserLauncher;
using Dazzle.Logger;
using Dazzle.Model;
using Lanrora.Launcher.WorkspaceBrowser;
using Newtonsoft.Json.Linq;
using Stubs.BrowserPage;

namespace Dazzle
{
    /// <summary>
    /// The program's end of the Enterprise Browser channel: opens the WebSocket on 127.0.0.1,
    /// hands each message to the BrowserMessageHandler, and joins the handler's dispatchers to
    /// the browser helper and its workspace calls to the program's own classes.
    /// </summary>
    public sealed class BrowserChannel : IDisposable
    {
        private BrowserChannel(WebSocketServer server, BrowserMessageHandler handler)
        {
            Server = server;
            Handler = handler;
        }

        public WebSocketServer Server { get; }

        public BrowserMessageHandler Handler { get; }

        /// <summary>
        /// Opens the channel on the given port of 127.0.0.1 (0: a free port, see Server.Port). The
        /// browser's account calls (a store's deletion) go through the program's account side, host.
        /// </summary>
        public static BrowserChannel Open(GlobalState state, AccountHost host, int port)
        {
            var server = new WebSocketServer(port);
            var handler = new BrowserMessageHandler { State = state };
            CtxBrowserHelper.Channel = server;
            CtxBrowserHelper.State = state;

            handler.CookieDispatcher = CtxBrowserHelper.SendNGSCookie;
            handler.SecondaryDSAuthTokenDispatcher = CtxBrowserHelper.SendSecondaryDSAuthToken;
            handler.SendTokenDispatcher = CtxBrowserHelper.SendToken;
            handler.StoreConfigDispatcher = CtxBrowserHelper.Send;
            handler.HandshakeHandler = (id, message) => CtxBrowserHelper.HandleHandshake(id, message, handler.GetIDPCookiesFromClient);
            handler.SendCebWSUICallbackDispatcher = (requestId, response) =>
                CtxBrowserHelper.SendResponseMessage(MessageToBrowser.GenericResponse, true, requestId, "", JToken.Parse(response));
            handler.ReInitializeUI = () => Task.Run(() => RefreshCurrentStore(state));
            handler.SetCookieTransporter(new WebViewCookieJar());
            handler.cebWSUIHandler = new CebWSUIHandler(state, host, handler.SendCebWSUICallbackDispatcher);
            handler.Initialized = true;

            server.MessageReceived += handler.ProcessMessage;
            server.ClientConnected += CtxBrowserHelper.StartHandshake;
            server.Start();
            return new BrowserChannel(server, handler);
        }

        /// <summary>
        /// The current store's list, fetched again once the browser has handed over its token.
        /// </summary>
        private static void RefreshCurrentStore(IGlobalState state)
        {
            IProvider provider = state.CurrentProvider;
            if (provider != null)
            {
                CebWSUIHandler.Refresh(state, provider);
            }
        }

        /// <summary>
        /// The -browserchannel job: the program's account side (as the -page job starts it, its
        /// page reading script calls from input) with the browser channel open, until input ends.
        /// </summary>
        public static int Serve(GlobalState state, int port)
        {
            using (var host = new AccountHost(state, Path.Combine(Path.GetTempPath(), "Dazzle.WebView")))
            using (BrowserChannel channel = Open(state, host, port))
            {
                Console.WriteLine("Enterprise Browser channel on 127.0.0.1:{0}", channel.Server.Port);
                ConsolePage.Instance.Run(Console.In);
                host.PageEnded();
            }

            return 0;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
