using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CWAFeatureFlagUpdater.Tests
{
    /// <summary>
    /// Runs stubs/FlagService/flag_service.py on a free port of 127.0.0.1 with the given data file,
    /// points the LaunchDarkly stand-in at it, and keeps the lines it prints (one per request).
    /// </summary>
    internal sealed class FlagService : IDisposable
    {
        private readonly Process process;
        private readonly string dataFile = Path.GetTempFileName();
        private readonly List<string> requests = new List<string>();

        public FlagService(string data)
        {
            File.WriteAllText(dataFile, data);
            process = Process.Start(new ProcessStartInfo("python3", $"\"{FindScript()}\" --port 0 --data \"{dataFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string first = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("flag service did not start");
            Environment.SetEnvironmentVariable("FEATURE_FLAG_SERVICE_URI", first.Substring("listening ".Length));
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (requests) requests.Add(line);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The request lines so far ("served {json}" or "refused {json}"), after a short wait for
        /// the service's output to arrive.
        /// </summary>
        public List<string> Requests()
        {
            Thread.Sleep(200);
            lock (requests) return new List<string>(requests);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FEATURE_FLAG_SERVICE_URI", null);
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
            File.Delete(dataFile);
        }

        private static string FindScript()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string script = Path.Combine(dir.FullName, "stubs", "FlagService", "flag_service.py");
                if (File.Exists(script))
                    return script;
            }
            throw new FileNotFoundException("stubs/FlagService/flag_service.py");
        }
    }
}
