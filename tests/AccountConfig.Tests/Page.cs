using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Dazzle;
using Newtonsoft.Json.Linq;
using Stubs.BrowserPage;

namespace AccountConfig.Tests
{
    /// <summary>
    /// The program's account part as the program starts it (AccountHost on an empty global
    /// state), with the console page: the test is the page, sending script calls and reading the
    /// calls native code makes into the page.
    /// </summary>
    public sealed class Page : IDisposable
    {
        private readonly BlockingCollection<Tuple<string, object[]>> calls = new BlockingCollection<Tuple<string, object[]>>();

        public Page()
        {
            ConsolePage.Instance.Output = TextWriter.Null;
            ConsolePage.Instance.ScriptCalled += OnScriptCalled;
            State = new GlobalState(new PassthroughClientHelper());
            Host = new AccountHost(State, Path.Combine(Path.GetTempPath(), "Dazzle.Tests.WebView"));
            Host.Window.Display = _ => { };
        }

        public GlobalState State { get; }
        public AccountHost Host { get; }

        public object Call(string line) => ConsolePage.Instance.Call(line);

        /// <summary>Waits for the page function to be called and returns its arguments.</summary>
        public object[] Expect(string function, int timeoutMs = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (calls.TryTake(out var call, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (call.Item1 == function)
                {
                    return call.Item2;
                }
            }
            throw new TimeoutException("the page was not called: " + function);
        }

        public static JObject Json(object text) => JObject.Parse((string)text);

        private void OnScriptCalled(string view, string function, object[] args)
        {
            calls.Add(Tuple.Create(function, args));
        }

        public void Dispose()
        {
            ConsolePage.Instance.ScriptCalled -= OnScriptCalled;
            foreach (var provider in State.Providers.ToList())
            {
                provider.Delete();
            }
            Host.Dispose();
            State.Dispose();
        }
    }
}
