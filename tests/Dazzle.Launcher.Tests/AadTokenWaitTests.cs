using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AADSSO;
using Dazzle.Browsers;
using Dazzle.LaunchUtils;
using Dazzle.LaunchUtils.Launcher;
using Newtonsoft.Json;
using Stubs.BrowserPage;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// The Azure AD access token wait of an AAD SSO launch: the controller asks the page (the
    /// console page stand-in behind the program's browser) for a token and waits for the page's
    /// reply, its error, or the timeout.
    /// </summary>
    public class AadTokenWaitTests : IDisposable
    {
        private const string AadIca = "[ApplicationServers]\r\nDesk=\r\n\r\n[Desk]\r\nLogonType=AzureAD\r\nAzureDeviceId=device-1\r\nAzureSSOnClientId=client-1\r\n" +
            "AzureSSOnResourceAppId=app-1\r\nAzureSSOnRedirectUrl=https://localhost/redirect\r\nAzureSSOnAuthorizeUrl=https://localhost/authorize\r\n";

        private readonly string root = Path.Combine(Path.GetTempPath(), "dazzle-aad-" + Guid.NewGuid().ToString("N"));
        private readonly AADSSOController controller;
        private Action<string, string, object[]> pageReply;

        public AadTokenWaitTests()
        {
            Environment.SetEnvironmentVariable("CCM_STATE_DIR", Path.Combine(root, "ccm"));
            ICtxWebBrowser browser = new CTXBrowserFactory().GetBrowser(new BrowserEnvironment(Path.Combine(root, "webview")), "main", new BrowserOptions());
            controller = new AADSSOController(browser, new CallsToJavascript(browser));
        }

        private IICALauncher Launcher(string ica)
        {
            IICALauncher launcher = LauncherFactory.GetICALauncher(ICALauncherType.Ccm);
            launcher.PrepareICA(new LauncherContext { Content = ica, FileLocation = Path.Combine(root, "ica"), LaunchTime = "1" });
            return launcher;
        }

        /// <summary>
        /// The page answers the token request with what answer returns (a call on the controller).
        /// </summary>
        private void PageAnswers(Action<string> answer)
        {
            pageReply = (view, function, args) =>
            {
                if (function == "ctxs_async_getAADAccessToken")
                {
                    string correlationId = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)args[0])["correlationId"];
                    Task.Run(() => answer(correlationId));
                }
            };
            ConsolePage.Instance.ScriptCalled += pageReply;
        }

        [Fact]
        public void PageReplyGivesTheAccessToken()
        {
            PageAnswers(id => controller.SetAADResponse(JsonConvert.SerializeObject(new { accessToken = "token-1", aadNonce = "nonce-1", correlationId = id })));

            Dictionary<string, string> response = controller.GetAADAccessToken("t-reply", Launcher(AadIca)).Result;

            Assert.Equal("token-1", response[AADSSOController.accessToken]);
            Assert.Equal("nonce-1", response[AADSSOController.aadNonce]);
        }

        [Fact]
        public void PageErrorEndsTheWaitWithTheError()
        {
            PageAnswers(id => controller.SetAADError(JsonConvert.SerializeObject(new { error = "consent_required", correlationId = id })));

            Dictionary<string, string> response = controller.GetAADAccessToken("t-error", Launcher(AadIca)).Result;

            Assert.Equal("consent_required", response[AADSSOController.error]);
            Assert.False(response.ContainsKey(AADSSOController.accessToken));
        }

        [Fact]
        public void NoReplyTimesOutWithAnError()
        {
            Dictionary<string, string> response = controller.GetAADAccessToken("t-timeout", Launcher(AadIca)).Result;

            Assert.Equal("Time out error while fetching the AAD access token", response[AADSSOController.error]);
        }

        [Fact]
        public void IcaFileWithoutTheAzureValuesAsksNothing()
        {
            bool asked = false;
            PageAnswers(id => asked = true);

            Dictionary<string, string> response = controller.GetAADAccessToken("t-missing", Launcher("[ApplicationServers]\r\nDesk=\r\n")).Result;

            Assert.StartsWith("Missing required ICA attributes", response[AADSSOController.error]);
            Assert.False(asked);
        }

        public void Dispose()
        {
            if (pageReply != null)
            {
                ConsolePage.Instance.ScriptCalled -= pageReply;
            }
            // The web view may still be writing its data folder: a few more tries, then the temporary folder is left.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    Directory.Delete(root, true);
                    break;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
        }
    }
}
