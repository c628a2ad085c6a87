/*
 * Builds what a browser-channel test needs. This is a temporary data folder with teststore,
 * StoreServer.exe serving it on a free loopback port, and one store key in the user's registry
 * with the test's extra values. It also includes a GlobalState from Program.CreateState trimmed to
 * that store, an optional AccountHost, and a BrowserChannel with a ClientWebSocket connected to
 * it. A background thread parses each incoming message into a shared list, and Expect and Reply
 * take matches from it under a lock, waiting with Monitor.Wait until Receive pulses. Dispose
 * closes the socket, channel and host, deletes stores the test added, stops the server, runs the
 * queued clean-ups, removes the fixture's registry keys and cache files, and deletes the folder
 * with retries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Dazzle;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Lanrora.Launcher.WorkspaceBrowser.Tests
{
    /// <summary>
    /// The program with the browser channel open as its start opens it, a store served by the
    /// store stand-in, and a browser connected to the channel. Everything a test adds to the
    /// registry is removed when it ends.
    /// </summary>
    public sealed class BrowserFixture : IDisposable
    {
        private readonly Process server;
        private readonly ClientWebSocket browser = new ClientWebSocket();
        /// <summary>
        /// Messages parsed by Receive and not yet taken by Expect; the list is also the lock and
        /// monitor object shared by the receive thread and the test thread.
        /// </summary>
        private readonly List<JObject> received = new List<JObject>();
        /// <summary>
        /// IDs of the stores the fixture wrote itself; any other provider is removed from State at
        /// start and deleted in Dispose.
        /// </summary>
        private readonly List<string> storeIds = new List<string>();
        /// <summary>
        /// Run in order of registration during Dispose, after the state is disposed and the server
        /// stopped.
        /// </summary>
        private readonly List<Action> cleanups = new List<Action>();

        public BrowserFixture(params (string Name, string Value)[] storeValues)
            : this(false, storeValues)
        {
        }

        /// <summary>
        /// withAccountHost: the program's account side runs too, as the -browserchannel job starts it.
        /// </summary>
        public BrowserFixture(bool withAccountHost, params (string Name, string Value)[] storeValues)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "dazzle-ceb-" + Guid.NewGuid().ToString("N"));
            string store = Path.Combine(DataFolder, "teststore");
            Directory.CreateDirectory(Path.Combine(store, "ica"));
            File.WriteAllText(Path.Combine(store, "resources.json"),
                "{ \"resources\": [ { \"id\": \"Editor\", \"name\": \"Editor\", \"type\": \"Application\", \"category\": \"Tools\" }," +
                " { \"id\": \"Desk\", \"name\": \"Full Desktop\", \"type\": \"Desktop\" } ] }");
            File.WriteAllText(Path.Combine(store, "ica", "Editor.ica"), "[WFClient]\r\nVersion=2\r\n\r\n[ApplicationServers]\r\nEditor=\r\n\r\n[Editor]\r\nAddress=127.0.0.1:1494\r\nInitialProgram=#Editor\r\nTitle=Editor\r\n");
            // The variable is set for the whole test process, so the next fixture replaces it with
            // its own folder.
            Environment.SetEnvironmentVariable("CCM_STATE_DIR", Path.Combine(DataFolder, "ccm"));
            StorePort = Loopback.FreePort();
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreServer.exe") + "\" --port " + StorePort + " --data \"" + DataFolder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Loopback.WaitForPort(StorePort, "Store server");

            // The store key is written before Program.CreateState so that the new state contains
            // it; the loop then drops every other store of the user from this state, without
            // touching their registry keys.
            StoreUrl = AddStore("teststore", storeValues);
            State = Program.CreateState();
            foreach (IProvider other in State.Providers.Where(p => !storeIds.Contains(p.ID)).ToList())
            {
                State.Providers.Remove(other);
            }

            if (withAccountHost)
            {
                Host = new AccountHost(State, Path.Combine(DataFolder, "webview"));
            }

            // The browser connects to whatever port the channel's server reports, and the receive
            // thread starts only once the socket is open.
            Channel = BrowserChannel.Open(State, Host, 0);
            browser.ConnectAsync(new Uri("ws://127.0.0.1:" + Channel.Server.Port + "/"), CancellationToken.None).Wait();
            // A background thread, so a reader still blocked on the socket does not keep the test
            // process alive.
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public string DataFolder { get; }

        public int StorePort { get; }

        public string StoreUrl { get; }

        public GlobalState State { get; }

        public BrowserChannel Channel { get; }

        public AccountHost Host { get; }

        public string BaseUrl => "http://127.0.0.1:" + StorePort + "/stores/";

        /// <summary>
        /// Adds a store key for a store of the stand-in with the given extra values ("{port}" in a
        /// value is the stand-in's port).
        /// </summary>
        private string AddStore(string storeName, (string Name, string Value)[] values)
        {
            string url = BaseUrl + storeName + "/";
            using (RegistryKey sites = Registry.CurrentUser.CreateSubKey(StoreProviderFactory.SitesKey))
            using (var scratch = new GlobalState(new PassthroughClientHelper()))
            {
                // The factory gets a throwaway GlobalState only so that it creates the store's key
                // under SitesKey. The provider's ID is kept because the key is reopened, and later
                // deleted, by that ID.
                IProvider provider = new StoreProviderFactory().Create(scratch, sites, "CebTest" + Guid.NewGuid().ToString("N").Substring(0, 8), url, string.Empty);
                storeIds.Add(provider.ID);
                using (RegistryKey key = sites.OpenSubKey(provider.ID, true))
                {
                    foreach ((string name, string value) in values)
                    {
                        key.SetValue(name, value.Replace("{port}", StorePort.ToString()));
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Sets a value of Software\Obrotro\Dazzle (HKCU, or HKLM) for the test.
        /// </summary>
        public void SetSetting(RegistryKey hive, string name, string value)
        {
            using (RegistryKey key = hive.CreateSubKey(Config.DazzleRegistryKey))
            {
                key.SetValue(name, value);
            }

            // The clean-up removes only this value, not the key, which other settings may share;
            // key is null when the key is already gone, and then nothing is deleted.
            cleanups.Add(() =>
            {
                using (RegistryKey key = hive.OpenSubKey(Config.DazzleRegistryKey, true))
                {
                    key?.DeleteValue(name, false);
                }
            });
        }

        public void OnDispose(Action cleanup)
        {
            cleanups.Add(cleanup);
        }

        public void Send(string json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            // Sends the whole text as one final text frame and blocks until the send completes.
            browser.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>
        /// The first message from the program that matches, waiting for it; null when none comes
        /// in time.
        /// </summary>
        public JObject Expect(Func<JObject, bool> match, int timeoutMs = 15000)
        {
            // Takes the first matching message out of the list so it is consumed only once, and
            // leaves non-matching messages for later calls. With no match, it waits until Receive
            // pulses or the time runs out, then scans again; with timeoutMs 500 and nothing
            // matching, it returns null after about 500 ms.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (true)
                {
                    JObject found = received.FirstOrDefault(match);
                    if (found != null)
                    {
                        received.Remove(found);
                        return found;
                    }

                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return null;
                    }

                    // Monitor.Wait releases the lock while waiting, which lets Receive add
                    // messages, and takes the lock back before the next scan.
                    Monitor.Wait(received, left);
                }
            }
        }

        /// <summary>
        /// The reply to a request: the message with that correlation id.
        /// </summary>
        public JObject Reply(string requestId, int timeoutMs = 15000)
        {
            // A message without correlationId gives a null string here and so never matches a
            // request id.
            return Expect(m => (string)m["correlationId"] == requestId, timeoutMs);
        }

        private void Receive()
        {
            var buffer = new byte[65536];
            var message = new MemoryStream();
            try
            {
                // The loop ends on a close frame or once the socket is no longer Open. A blocked
                // read failing because the socket was closed or disposed surfaces as an
                // AggregateException from .Result or as an ObjectDisposedException, and either one
                // just ends the thread.
                while (browser.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = browser.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return;
                    }

                    // A message larger than the buffer arrives over several reads, which are
                    // appended here until EndOfMessage.
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        JObject parsed = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                        // Reset for the next message, after the complete text has been parsed.
                        message.SetLength(0);
                        lock (received)
                        {
                            received.Add(parsed);
                            // PulseAll wakes every waiting Expect call, and each one rescans the
                            // list for its own match.
                            Monitor.PulseAll(received);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is AggregateException || ex is ObjectDisposedException)
            {
            }
        }



        public void Dispose()
        {
            try
            {
                // Closes the sending side, waiting at most one second; an AggregateException means
                // the channel has already gone and is ignored.
                browser.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None).Wait(1000);
            }
            catch (AggregateException)
            {
            }

            // A socket left open keeps its keep-alive timer, which Mono's timer thread may be
            // sorting when the test domain unloads; that hangs the test run.
            browser.Dispose();
            Channel.Dispose();
            Host?.Dispose();
            // Providers not in storeIds were added by the test through the channel, such as the
            // added/ store, and are deleted through the provider; the fixture's own keys are
            // removed further down.
            foreach (IProvider added in State.Providers.Where(p => !storeIds.Contains(p.ID)).ToList())
            {
                added.Delete();
            }

            // The state is disposed before the server is killed and before the queued clean-ups
            // run.
            State.Dispose();
            if (!server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }

            foreach (Action cleanup in cleanups)
            {
                cleanup();
            }

            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey, true))
            {
                foreach (string id in storeIds)
                {
                    // A store that a test deleted through the channel has no key left; the null
                    // checks and throwOnMissingSubKey false let this loop carry on.
                    string srid = (string)sites?.OpenSubKey(id)?.GetValue("serviceRecordId");
                    if (srid != null)
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Receiver\SR\Store\" + srid, false);
                    }

                    sites?.DeleteSubKeyTree(id, false);
                    File.Delete(Path.Combine(Config.CacheDirectory, id + "_Cache.xml"));
                }
            }

            // The session manager stand-in may still be writing its state under the folder.
            for (int attempt = 0; ; attempt++)
            {
                // Attempts 0 to 9 that fail with IOException sleep 200 ms and retry, about two
                // seconds in all; an IOException on the eleventh attempt is not caught and leaves
                // Dispose.
                try
                {
                    Directory.Delete(DataFolder, true);
                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
