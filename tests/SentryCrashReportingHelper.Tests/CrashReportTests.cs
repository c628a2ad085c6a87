/*
 * Checks that SentryCrashReporting sends crash reports to an HTTP listener on a free loopback port
 * only under two conditions: the user's isSentryCrashReportingEnabled DWORD is 1, and the machine
 * policy does not disable third-party data. The constructor registers the FeatureFlagHelper
 * library path for each architecture, builds a DSN for the listener, and starts a background
 * thread that records every request. Tests read those records through ReportWith or Received.
 * Dispose closes the SDK and the listener and removes the registry values the tests wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Sentry;
using Xunit;

namespace SentryCrashReportingHelper.Tests
{
    /// <summary>
    /// Crash reports go to the Sentry endpoint (here an HTTP listener on 127.0.0.1) only when the
    /// feature flag that CWAFeatureFlagUpdater writes allows it; the flag is read through the
    /// FeatureFlagHelper stand-in.
    /// </summary>
    public class CrashReportTests : IDisposable
    {
        private const string ModulesKey = @"Software\Obrotro\Receiver\Modules\FeatureFlagHelper.dll";
        private const string FeatureKey = @"SOFTWARE\Obrotro\Receiver\Feature";
        private const string Flag = "isSentryCrashReportingEnabled";
        private const string PolicyKey = @"SOFTWARE\Policies\Obrotro\ICA Client\Compliance\Disable3rdPartyData";

        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> bodies = new List<string>();
        private readonly string dsn;

        public CrashReportTests()
        {
            using (RegistryKey modules = Registry.LocalMachine.CreateSubKey(ModulesKey))
            {
                // The same library path is registered for X64, ARM64 and X86, so the lookup finds
                // it whichever architecture it asks for.
                string module = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libFeatureFlagHelper.so");
                foreach (string architecture in new[] { "X64", "ARM64", "X86" })
                {
                    modules.SetValue(architecture, module);
                }
            }

            // Binding port 0 lets the system choose a free port. The probe is stopped again so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // DSN with public key "publickey", the listener's host and port, and project 1, so
            // envelopes are posted to /api/1/envelope/.
            dsn = $"http://publickey@127.0.0.1:{port}/1";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // SentrySdk is static, so it is closed here to keep a client started in one test from
            // carrying into the next.
            SentrySdk.Close();
            listener.Close();
            Registry.LocalMachine.DeleteSubKeyTree(ModulesKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            using (RegistryKey feature = Registry.CurrentUser.OpenSubKey(FeatureKey, true))
            {
                // The Feature key is missing if SetFlag never ran, hence the null check. Only the
                // flag value is removed, not the key.
                feature?.DeleteValue(Flag, false);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives. Once Dispose closes the listener, this
                    // throws and the catch below ends the thread.
                    HttpListenerContext context = listener.GetContext();
                    Stream body = context.Request.InputStream;
                    // Bodies sent with gzip Content-Encoding are decompressed before reading.
                    if (string.Equals(context.Request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                    {
                        body = new GZipStream(body, CompressionMode.Decompress);
                    }

                    using (var reader = new StreamReader(body, Encoding.UTF8))
                    {
                        // Each record is the request path, a newline, then the body, so one string
                        // lets a test check both the endpoint and the payload.
                        string text = context.Request.Url.AbsolutePath + "\n" + reader.ReadToEnd();
                        // Locked because the test thread reads the list through Received while
                        // this thread adds to it.
                        lock (bodies)
                        {
                            bodies.Add(text);
                        }
                    }

                    // Every request gets status 200 with the body {}.
                    byte[] reply = Encoding.UTF8.GetBytes("{}");
                    context.Response.StatusCode = 200;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        private static void SetFlag(bool enabled)
        {
            using (RegistryKey feature = Registry.CurrentUser.CreateSubKey(FeatureKey))
            {
                feature.SetValue(Flag, enabled ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        private string[] Received()
        {
            lock (bodies)
            {
                return bodies.ToArray();
            }
        }

        /// <summary>The one report received (waiting up to 5 s) that holds the text.</summary>
        private string ReportWith(string text)
        {
            // Polls every 100 ms, at most 50 times (about 5 s), until some record holds the text.
            // Single then throws if no record matches or if more than one does.
            for (int i = 0; i < 50 && !Received().Any(b => b.Contains(text)); i++)
            {
                Thread.Sleep(100);
            }

            return Received().Single(b => b.Contains(text));
        }

        [Fact]
        public void CrashReport_IsSentToTheEndpoint_WhenTheFlagAllowsIt()
        {
            SetFlag(true);
            var reporting = new SentryCrashReporting();
            Assert.False(reporting.IsSentryFlagDisabled());

            reporting.InitCrashReporting(dsn, "Tests");
            SentryCrashReporting.CaptureExceptionWithScope(new InvalidOperationException("launch blew up"), "while launching");
            SentryCrashReporting.Flush();

            string report = ReportWith("launch blew up");
            Assert.StartsWith("/api/1/envelope/", report);
            Assert.Contains("while launching", report);
        }

        [Fact]
        public void AnUnhandledExceptionInAJobOfTheProgram_ReachesTheEndpointWithTheProgramsTags()
        {
            SetFlag(true);
            // Dazzle.exe from the Debug build of 003_DazzleLauncher, found four folders above the
            // test output folder.
            string dazzle = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "003_DazzleLauncher", "bin", "Debug", "Dazzle.exe"));
            // This listener holds the port passed as -browserchannel, so the program's own bind on
            // it fails.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            // The Enterprise Browser channel's port is taken: the job fails with no handler.
            var psi = new ProcessStartInfo("mono", $"\"{dazzle}\" -browserchannel {((IPEndPoint)busy.LocalEndpoint).Port}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // SENTRY_DSN sends the program's reports to this test's listener. MONO_IOMAP=all has
            // Mono ignore case and separator differences in file paths.
            psi.EnvironmentVariables["SENTRY_DSN"] = dsn;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(psi))
            {
                // Stdout is read asynchronously while stderr is read to its end, so neither pipe
                // can fill up and stall the program.
                program.StandardInput.Close();
                var output = program.StandardOutput.ReadToEndAsync();
                string error = program.StandardError.ReadToEnd();
                // Allows up to 60 s and requires a non-zero exit code. If the check fails, the
                // message shows both outputs.
                Assert.True(program.WaitForExit(60000) && program.ExitCode != 0, output.Result + error);
            }
            busy.Stop();

            // Found by the socket error text, the report must show an unhandled SocketException
            // tagged with the process name and carrying a user id.
            string report = ReportWith("Address already in use");
            Assert.Contains("\"type\":\"System.Net.Sockets.SocketException\"", report);
            Assert.Contains("\"handled\":false", report);
            Assert.Contains("\"tags\":{\"process\":\"Dazzle\"", report);
            Assert.Contains("\"user\":{\"id\":", report);
        }

        [Fact]
        public void NoCrashReport_IsSent_WhenTheFlagIsOff()
        {
            SetFlag(false);
            AssertACrashSendsNothing();
        }

        [Fact]
        public void NoCrashReport_IsSent_WhenTheMachinePolicyDisablesThirdPartyData()
        {
            SetFlag(true);
            using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                // DisableSend 1 under this policy key must stop reports even though the user flag
                // allows them.
                policy.SetValue("DisableSend", 1, RegistryValueKind.DWord);
            }
            AssertACrashSendsNothing();
        }

        /// <summary>Reporting counts as disabled, and a crash after its start sends nothing.</summary>
        private void AssertACrashSendsNothing()
        {
            var reporting = new SentryCrashReporting();
            Assert.True(reporting.IsSentryFlagDisabled());

            reporting.InitCrashReporting(dsn, "Tests");
            SentryCrashReporting.CaptureExceptionWithScope(new InvalidOperationException("launch blew up"), "while launching");
            SentryCrashReporting.Flush();
            // Waits half a second so any report the SDK did send would have reached the listener
            // before the check that nothing arrived.
            Thread.Sleep(500);

            Assert.Empty(Received());
        }
    }
}
