// Stand-in for the embedded browser engine and the web page it shows: a console page.
// Each input line is one script call "object.method(json args)"; it invokes the object the
// program registered under that name (SetJavaScriptObjectRepository) and prints its result.
// Each call that native code makes into the page is printed as "<view>> function(json args)".
// A call on an object registered as asynchronous does not hold up the next line: its result is
// printed when it returns. A line "wait <ms>" makes the page idle that long. Navigations to http(s) URLs are fetched (redirects followed one by one), so a server can
// redirect the page; any other URL is only printed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.BrowserPage
{
    public sealed class ConsolePage
    {
        public static ConsolePage Instance { get; } = new ConsolePage();

        private readonly ConcurrentDictionary<string, object> objects = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, bool> asyncObjects = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentBag<Task> pendingCalls = new ConcurrentBag<Task>();
        private readonly object outputLock = new object();

        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Raised for each call native code makes into the page: view, function, arguments.</summary>
        public event Action<string, string, object[]> ScriptCalled;

        public void AddHostObject(string name, object obj, bool isAsync = false)
        {
            objects[name] = obj;
            asyncObjects[name] = isAsync;
            Print($"[page] object registered: {name}");
        }

        public object GetHostObject(string name)
        {
            objects.TryGetValue(name, out var obj);
            return obj;
        }

        public void ExecuteScript(string view, string function, object[] args)
        {
            Print($"{view}> {function}({string.Join(", ", (args ?? new object[0]).Select(a => JsonConvert.SerializeObject(a)))})");
            ScriptCalled?.Invoke(view, function, args ?? new object[0]);
        }

        /// <summary>
        /// Navigates: every URL of the chain is first offered to navigationStarting, which cancels it
        /// by returning true. http(s) URLs are fetched and a redirect continues the chain.
        /// </summary>
        public void Navigate(string view, string url, Func<string, bool> navigationStarting)
        {
            for (int hops = 0; url != null && hops < 10; hops++)
            {
                Print($"{view}> navigate {url}");
                if (navigationStarting != null && navigationStarting(url))
                {
                    Print($"{view}> navigation cancelled");
                    return;
                }
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                url = Fetch(view, url);
            }
        }

        private string Fetch(string view, string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.AllowAutoRedirect = false;
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Print($"{view}> loaded {(int)response.StatusCode}");
                    int status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers["Location"] != null)
                    {
                        return new Uri(new Uri(url), response.Headers["Location"]).ToString();
                    }
                }
            }
            catch (WebException ex)
            {
                Print($"{view}> load failed: {ex.Message}");
            }
            return null;
        }

        /// <summary>Runs one line "object.method(json args)" and returns the method's result.</summary>
        public object Call(string line)
        {
            line = line.Trim();
            int open = line.IndexOf('(');
            int dot = open < 0 ? -1 : line.LastIndexOf('.', open);
            if (open < 0 || dot < 0 || !line.EndsWith(")"))
            {
                throw new FormatException("expected object.method(json args): " + line);
            }
            string objectName = line.Substring(0, dot);
            string methodName = line.Substring(dot + 1, open - dot - 1);
            var args = JArray.Parse("[" + line.Substring(open + 1, line.Length - open - 2) + "]");

            if (!objects.TryGetValue(objectName, out var target))
            {
                throw new MissingMemberException("no object registered as " + objectName);
            }
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Count);
            if (method == null)
            {
                throw new MissingMethodException(objectName, methodName);
            }
            var parameters = method.GetParameters();
            var values = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                values[i] = ToParameter(args[i], parameters[i].ParameterType);
            }
            try
            {
                return method.Invoke(target, values);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static object ToParameter(JToken token, Type type)
        {
            // Script passes objects to string parameters as JSON text.
            if (type == typeof(string) && token.Type != JTokenType.String && token.Type != JTokenType.Null)
            {
                return token.ToString(Formatting.None);
            }
            return token.ToObject(type);
        }

        /// <summary>
        /// Reads script calls until the input ends, printing each result or error. Calls on
        /// asynchronous objects may still run when it returns (see WaitForCalls).
        /// </summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                // "wait <ms>": the page idles, so that native work started by earlier calls can
                // answer before the next line (or before the input ends).
                if (line.StartsWith("wait ") && int.TryParse(line.Substring(5).Trim(), out int ms))
                {
                    System.Threading.Thread.Sleep(ms);
                    continue;
                }
                int open = line.IndexOf('(');
                int dot = open < 0 ? -1 : line.LastIndexOf('.', open);
                if (dot > 0 && asyncObjects.TryGetValue(line.Substring(0, dot).Trim(), out bool isAsync) && isAsync)
                {
                    string call = line;
                    pendingCalls.Add(Task.Run(() => Answer(call)));
                }
                else
                {
                    Answer(line);
                }
            }
        }

        /// <summary>Waits, at most the time given, for the calls on asynchronous objects that are still running.</summary>
        public void WaitForCalls(TimeSpan timeout)
        {
            Task.WaitAll(pendingCalls.ToArray(), timeout);
        }

        private void Answer(string line)
        {
            try
            {
                var result = Call(line);
                Print("< " + (result == null ? "undefined" : JsonConvert.SerializeObject(result)));
            }
            catch (Exception ex)
            {
                Print("! " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void Print(string text)
        {
            lock (outputLock)
            {
                Output.WriteLine(text);
                Output.Flush();
            }
        }
    }
}
