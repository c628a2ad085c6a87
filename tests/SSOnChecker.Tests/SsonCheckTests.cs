/*
 * Runs the built SSOnChecker.exe in a Sandbox against a local store server process and checks its
 * exit code and output. A test first writes the store's config.xml into the sandbox data folder
 * and starts the server on a free loopback port. It may then set the internet zone's 1A00 value
 * before running the checker on the config.xml URL. Exit code 0 means the check passed, 1 that it
 * failed, and 2 that it could not be carried out. Dispose stops the server if one was started and
 * removes the sandbox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TestSupport;
using Xunit;

namespace SSOnChecker.Tests
{
    /// <summary>
    /// SSOnChecker.exe against the store stand-in, which serves each store's config.xml from a
    /// data folder made here.
    /// </summary>
    public class SsonCheckTests : IDisposable
    {
        private const string InternetZone = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
        private static readonly string Checker = Sandbox.BuiltFile("029_SSOnChecker", "SSOnChecker.exe");

        private readonly Sandbox box = new Sandbox();
        /// <summary>
        /// Picked once per test instance, so the server's --port and the URL in Check always agree.
        /// </summary>
        private readonly int port = Loopback.FreePort();
        private Process server;


        private void StartStore(params string[] logonMethods)
        {
            // Builds a minimal PNAgent_Configuration with one LogonMethod element per argument;
            // ("prompt", "sson") gives two elements in that order.
            StartStoreWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><PNAgent_Configuration><Logon>" +
                string.Concat(Array.ConvertAll(logonMethods, m => "<LogonMethod>" + m + "</LogonMethod>")) +
                "</Logon></PNAgent_Configuration>");
        }

        /// <summary>Serves the store with this config.xml; none when null.</summary>
        private void StartStoreWith(string configXml)
        {
            string data = Path.Combine(box.Root, "data");
            Directory.CreateDirectory(Path.Combine(data, "store"));
            // With null, the store folder exists but holds no config.xml, which the NotFound case
            // of the theory below relies on.
            if (configXml != null)
            {
                box.WriteFile(Path.Combine(data, "store", "config.xml"), configXml);
            }
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Sandbox.BuiltFile("stubs/StoreServer", "StoreServer.exe") + "\" --port " + port + " --data \"" + data + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server prints its first line, so the checker does not run before
            // the server has written anything.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// The checker takes the config.xml URL and the store name as arguments and runs with its
        /// own folder as working directory.
        /// </summary>
        private (int ExitCode, string Output) Check() =>
            box.Run(Checker, "http://127.0.0.1:" + port + "/stores/store/config.xml store", Path.GetDirectoryName(Checker));

        [Fact]
        public void PassesWhenTheStoreOffersSsonAndTheZoneLogsOnSilently()
        {
            StartStore("prompt", "sson");
            box.SetValue(false, InternetZone, "1A00", 0);

            var (exit, output) = Check();

            Assert.True(exit == 0, output);
            Assert.Contains("Auth methods: 'prompt, sson'", output);
            Assert.Contains("SSON check passed", output);
        }

        [Fact]
        public void FailsWhenTheStoreDoesNotOfferSson()
        {
            StartStore("prompt");
            box.SetValue(false, InternetZone, "1A00", 0);

            var (exit, output) = Check();

            Assert.True(exit == 1, output);
            Assert.Contains("Passthrough enabled on server (sson): False", output);
            Assert.Contains("SSON check failed", output);
        }

        [Fact]
        public void FailsWhenTheZonePromptsForCredentials()
        {
            // Default policy: automatic logon only in the intranet zone, and 127.0.0.1 is in the internet zone.
            StartStore("sson");

            var (exit, output) = Check();

            Assert.True(exit == 1, output);
            Assert.Contains("Passthrough allowed by the client (zone logon policy): False", output);
        }

        [Fact]
        public void ReportsAnErrorWhenTheServerIsDown()
        {
            // No store is started, so nothing listens on the port and the checker ends with exit
            // 2.
            var (exit, output) = Check();

            Assert.True(exit == 2, output);
            Assert.Contains("Could not reach", output);
        }

        [Fact]
        public void ReportsAnErrorForAUrlThatIsNotHttp()
        {
            // A file URL is rejected with exit 2, and no store is started for this test.
            var (exit, output) = box.Run(Checker, "file:///etc/hostname store", Path.GetDirectoryName(Checker));

            Assert.True(exit == 2, output);
            Assert.Contains("Not an HTTP URL: file:///etc/hostname", output);
        }

        [Theory]
        [InlineData(null, "Returned unexpected Http code: NotFound")]
        [InlineData("<PNAgent_Configuration><Logon>", "Could not parse config.xml")]
        public void ReportsAnErrorWhenTheStoreHasNoReadableConfig(string configXml, string error)
        {
            // Null leaves config.xml missing, so the checker reports the NotFound status. The
            // truncated XML is served but fails to parse. Both cases end with exit 2.
            StartStoreWith(configXml);

            var (exit, output) = Check();

            Assert.True(exit == 2, output);
            Assert.Contains(error, output);
        }

        public void Dispose()
        {
            // Stays null in tests that never start a store.
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
                server.Dispose();
            }
            box.Dispose();
        }
    }
}
