using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using TestSupport;
using Xunit;

namespace CWAFeatureFlagUpdater.Tests
{
    /// <summary>
    /// Runs CWAFeatureFlagUpdater.Program through reflection against a local flag service, and
    /// checks the Feature values it writes under HKCU.
    /// </summary>
    public class FeatureFlagUpdaterTests : IDisposable
    {
        private const string FeaturePath = @"SOFTWARE\Obrotro\Receiver\Feature";
        private const string SitesPath = @"Software\Obrotro\Dazzle\Sites\";
        private const string AccountsPath = @"SOFTWARE\Obrotro\Receiver\GalretiaAccount\";
        /// <summary>
        /// The user key expected when no primary store host can be found.
        /// </summary>
        private const string StaticClientId = "8D3D87F6-A3D9-49BD-8007-825BE81BED7D";
        private static readonly string[] Flags = { "FfBool", "FfNumber", "FfText" };

        // The placeholder keys of the program name its two environments.
        private const string Data = @"{""environments"": {
            ""YOUR_LAUNCHDARKLY_PROD_MOBILE_KEY"": {
                ""FfBool"": {""value"": false, ""rules"": [{""attribute"": ""CtxStoreHostName"", ""contains"": ""store.example.com;"", ""value"": true}]},
                ""FfNumber"": {""value"": 42},
                ""FfText"": {""value"": ""prod"", ""rules"": [{""attribute"": ""key"", ""equals"": ""other.example.net"", ""value"": ""primary""}]}},
            ""YOUR_LAUNCHDARKLY_TEST_MOBILE_KEY"": {
                ""FfText"": {""value"": ""test""}}}}";

        /// <summary>
        /// Program's members are non-public and static, so they are reached by reflection. The true
        /// argument makes a missing type throw.
        /// </summary>
        private static readonly Type ProgramType = Assembly.Load("CWAFeatureFlagUpdater").GetType("CWAFeatureFlagUpdater.Program", true);
        private readonly RegistryScratch registry = new RegistryScratch();

        public FeatureFlagUpdaterTests()
        {
            // The program writes these values itself, so they are tracked here rather than through
            // Set.
            foreach (string flag in Flags)
                registry.Track(Registry.CurrentUser, FeaturePath, flag);
        }

        public void Dispose() => registry.Dispose();

        /// <summary>
        /// Exceptions thrown by the method come back wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(string method, params object[] args) =>
            ProgramType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        /// <summary>
        /// The cast passes the empty array as Main's one argument. Without it, the array would fill
        /// the params array itself and Main would get no arguments.
        /// </summary>
        private static void RunMain() => Call("Main", (object)new string[0]);

        private static object Feature(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FeaturePath))
                return key?.GetValue(name);
        }

        private void AddStore(string name, string serviceRecordId, string configUrl)
        {
            registry.Set(Registry.CurrentUser, SitesPath + name, "serviceRecordId", serviceRecordId);
            if (configUrl != null)
                registry.Set(Registry.CurrentUser, SitesPath + name, "configUrl", configUrl);
        }

        private void AddPrimaryAccount(string serviceRecordId)
        {
            registry.Set(Registry.CurrentUser, AccountsPath + "ffAccount", "IsPrimary", "True");
            // A primary account names its store by a subkey called after the store's
            // serviceRecordId. The "x" value only makes that subkey exist.
            registry.Set(Registry.CurrentUser, AccountsPath + "ffAccount\\" + serviceRecordId, "x", "1");
        }

        [Fact]
        public void MainWritesTheFlagsOfTheStoresToTheRegistry()
        {
            // The host is in mixed case. It must come out lowercased and followed by ";" to match
            // FfBool's rule "store.example.com;".
            AddStore("ffStoreA", "sr-ff-a", "https://Store.Example.com/Citrix/Store/discovery");
            AddStore("ffStoreB", "sr-ff-b", "https://other.example.net:8443/discovery");
            // Store B is primary, so its host becomes the context key and FfText's rule gives
            // "primary".
            AddPrimaryAccount("sr-ff-b");
            // A number flag stored as text is replaced by the served integer.
            registry.Set(Registry.CurrentUser, FeaturePath, "FfNumber", "old text");

            using (var service = new FlagService(Data))
            {
                RunMain();

                // One run makes exactly one request.
                string served = Assert.Single(service.Requests());
                Assert.StartsWith("served ", served);
                Assert.Contains("\"key\": \"other.example.net\"", served);
                Assert.Contains("store.example.com;", served);
                Assert.Contains("other.example.net;", served);
                Assert.Contains("\"CWAVersion\"", served);
            }

            // Booleans are written as the text "true", numbers as integers, and text as strings.
            Assert.Equal("true", Feature("FfBool"));
            Assert.Equal(42, Feature("FfNumber"));
            Assert.Equal("primary", Feature("FfText"));
        }

        [Fact]
        public void SecondCopyInTheSessionExitsWithoutWriting()
        {
            // Holding the session mutex makes Main behave as a second copy.
            using (var service = new FlagService(Data))
            using (var firstCopy = new Mutex(true, @"Local\ObrotroFFUpdater", out bool created))
            {
                Assert.True(created);

                RunMain();

                Assert.Empty(service.Requests());
                Assert.All(Flags, flag => Assert.Null(Feature(flag)));
                // A mutex must be released by the thread that owns it, before it is disposed.
                firstCopy.ReleaseMutex();
            }
        }

        [Theory]
        [InlineData("TRUE", "test")]
        [InlineData("1", "prod")]
        public void TestEnvironmentSwitchPicksTheKey(string switchValue, string expected)
        {
            // Per these cases, "TRUE" selects the test environment key and "1" keeps the prod key.
            registry.Set(Registry.LocalMachine, @"Software\Obrotro", "EnableFeatureFlagTestEnv", switchValue);

            using (new FlagService(Data))
                RunMain();

            Assert.Equal(expected, Feature("FfText"));
        }

        [Fact]
        public void RefusedKeyLeavesTheStoredFlags()
        {
            registry.Set(Registry.CurrentUser, FeaturePath, "FfText", "kept");

            // With no environments, the service refuses any key.
            using (var service = new FlagService(@"{""environments"": {}}"))
            {
                RunMain();
                Assert.StartsWith("refused ", Assert.Single(service.Requests()));
            }

            Assert.Equal("kept", Feature("FfText"));
        }

        [Fact]
        public void FractionalNumberFlagKeepsItsStoredValue_AndTheNextFlagsAreWritten()
        {
            // 2.5 can't be stored as an integer, so the old 7 stays. FfText, which comes after it,
            // is still written.
            registry.Set(Registry.CurrentUser, FeaturePath, "FfNumber", 7);

            using (new FlagService(@"{""environments"": {""YOUR_LAUNCHDARKLY_PROD_MOBILE_KEY"": {
                ""FfNumber"": {""value"": 2.5}, ""FfText"": {""value"": ""prod""}}}}"))
                RunMain();

            Assert.Equal(7, Feature("FfNumber"));
            Assert.Equal("prod", Feature("FfText"));
        }

        [Fact]
        public void StoreUrlsAreTheHostsOfTheStoresConfigUrls()
        {
            AddStore("ffStoreA", "sr-ff-a", "https://FfStore.Example.com/Citrix/Store/discovery");
            AddStore("ffStoreB", "sr-ff-b", "http://ffstore2.example.org/discovery");

            // Hosts come back lowercased, without scheme, port or path.
            var hosts = (List<string>)Call("GetStoreURLInfo");

            Assert.Contains("ffstore.example.com", hosts);
            Assert.Contains("ffstore2.example.org", hosts);
        }

        /// <summary>
        /// Without a primary account, or when its config URL can't be parsed, the key falls back to
        /// StaticClientId. Otherwise it is the lowercased host without the port.
        /// </summary>
        [Theory]
        [InlineData(null, StaticClientId)]
        [InlineData("https://MiXed.Example.COM:8443/Citrix/discovery", "mixed.example.com")]
        [InlineData("not a url", StaticClientId)]
        public void UserKeyIsThePrimaryStoreHost(string primaryConfigUrl, string expected)
        {
            if (primaryConfigUrl != null)
            {
                AddStore("ffPrimary", "sr-ff-p", primaryConfigUrl);
                AddPrimaryAccount("sr-ff-p");
            }

            Assert.Equal(expected, Call("GetUserKey"));
        }
    }
}
