using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AuthmanLite;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Stubs.BrowserPage;
using Xunit;

namespace AccountConfig.Tests
{
    /// <summary>AuthmanLite requests that the page answers, through the program's AccountHost.</summary>
    public class SignInTests : IClassFixture<StandIns>, IDisposable
    {
        private const string StoreRef = "https://store.example/Obrotro/Store/discovery";
        private readonly StandIns standIns;
        private readonly Page page = new Page();
        private readonly IAuthmanLiteController aml;

        public SignInTests(StandIns standIns)
        {
            this.standIns = standIns;
            aml = page.Host.AuthmanLite;
            page.Call("ctxsNative.AuthmanLiteReady(\"{}\")");
        }

        public void Dispose()
        {
            page.Dispose();
        }

        private string Encrypt(string referenceUri, string token)
        {
            return (string)page.Call("ctxsNative.Encrypt(" + JsonConvert.SerializeObject(referenceUri) + ", " + JsonConvert.SerializeObject(token) + ")");
        }

        [Fact]
        public void SignInView_OpensOnTheLoginUrl_ARedirectCompletesIt_AndExitWebviewClosesIt()
        {
            string login = "ctxsNative.openLoginUrl(" + JsonConvert.SerializeObject(new { startUrl = standIns.StoreUrl + "config.xml", referenceUri = StoreRef, webViewType = "idp" }) + ")";
            page.Call(login);
            Assert.Equal(Dazzle.BaseClassLibrary.View.Login, page.Host.Window.CurrentView);

            // The identity provider redirects the signed-in page to the program's scheme.
            string redirect = standIns.ConfigUrl + "logout?post_logout_redirect_uri=" + Uri.EscapeDataString("ctxwinamloauth://done?code=1");
            page.Call("AuthmanliteLoginView.LoadURL(" + JsonConvert.SerializeObject(redirect) + ")");
            Assert.Equal(new object[] { "ctxwinamloauth://done/?code=1", StoreRef, "idp" }, page.Expect("ctxs_exit_webview"));
            Assert.NotEqual(Dazzle.BaseClassLibrary.View.Login, page.Host.Window.CurrentView);

            page.Call(login);
            page.Call("external.obrotroExitWebview(\"closed\")");
            Assert.Equal("closed", page.Expect("ctxs_exit_webview")[0]);
            Assert.NotEqual(Dazzle.BaseClassLibrary.View.Login, page.Host.Window.CurrentView);
        }

        [Fact]
        public void LoggedOnState_IsTheStateThePageAnswers()
        {
            var request = Task.Run(() => aml.IsLoggedOnToAuthService("https://tokens.example/"));
            var args = page.Expect("isLoggedOnToAMLService");
            Assert.Equal("https://tokens.example/", args[1]);

            page.Call("ctxsNative.SetLoggedOnState(\"" + args[0] + "\", \"true\")");

            Assert.True(request.Wait(5000));
            Assert.True(request.Result);
        }

        [Fact]
        public void SecondaryToken_IsTheTokenThePageAnswersForTheRequestId()
        {
            var request = Task.Run(() => aml.GetSecondaryToken("{\"url\":\"https://store.example/x\"}", "", "{}"));
            var payload = JObject.Parse((string)page.Expect("getSecondaryTokenForUrl")[0]);

            page.Call("ctxsNative.getSecondaryTokenForUrlComplete(" + JsonConvert.SerializeObject(new { id = (string)payload["id"], token = "secondary-1" }) + ")");

            Assert.True(request.Wait(5000));
            Assert.Equal("secondary-1", request.Result.Token);
        }

        [Fact]
        public void CachedPrimaryToken_IsDecryptedWithItsStore()
        {
            string cipher = Encrypt(StoreRef, "primary-secret");
            var request = Task.Run(() => aml.getCachedPrimaryTokenEntry("{\"referenceUri\":\"" + StoreRef + "\"}"));
            var args = page.Expect("getCachedPrimaryTokenEntry");

            page.Call("ctxsNative.getCachedPrimaryTokenEntryComplete(\"" + args[0] + "\", " + JsonConvert.SerializeObject(new { referenceUri = StoreRef, token = cipher }) + ")");

            Assert.True(request.Wait(5000));
            Assert.Equal("primary-secret", (string)JObject.Parse(request.Result)["token"]);
        }

        [Fact]
        public void TokenUpdates_AreDecryptedAndSentAsEvents_OnlyForLoginAndRefresh()
        {
            var received = new List<string>();
            EventHandler handler = (s, e) => { lock (received) { received.Add(((PrimaryTokenUpdateEventArgs)e).Token); } };
            EventManager.Register("PrimaryTokenUpdated", handler);
            try
            {
                string cipher = Encrypt(StoreRef, "updated-secret");
                foreach (var reason in new[] { "silent", "login" })
                {
                    var update = new
                    {
                        type = AuthmanLiteController.PRIMARY_TOKEN_REFRESH,
                        payload = new { tokens = new[] { new { referenceUri = StoreRef, token = cipher } } },
                        meta = new { reason }
                    };
                    page.Call("ctxsNative.dispatchEventToNative(" + JsonConvert.SerializeObject(update) + ")");
                }
                for (int i = 0; i < 50 && received.Count == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                System.Threading.Thread.Sleep(300);

                Assert.Single(received);
                Assert.Equal("updated-secret", (string)JObject.Parse(received[0])["token"]);
            }
            finally
            {
                EventManager.Unregister("PrimaryTokenUpdated", handler);
            }
        }

        [Fact]
        public void PageFetch_IsMadeNativelyAndAnsweredToItsCallback()
        {
            string url = standIns.ConfigUrl + "settings?url=" + Uri.EscapeDataString("http://127.0.0.1/");
            page.Call("ctxsNative.fetchWithCallback(\"cb-1\", " + JsonConvert.SerializeObject(new { method = "GET", url }) + ")");

            var reply = page.Expect("fetchComplete");
            Assert.Equal("cb-1", reply[0]);
            var result = JObject.Parse((string)reply[1]);
            Assert.Equal(200, (int)result["statusCode"]);
            Assert.Contains("Demo Workspace", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)result["body"])));
        }

        [Fact]
        public void Requests_AreCompletedByTheirOwnIdOnly_AndAbortedByCleanExit()
        {
            var first = Task.Run(() => aml.SendReceive("{\"url\":\"https://store.example/a\"}", "", "{}"));
            var firstId = (string)page.Expect("authStart")[3];
            var second = Task.Run(() => aml.SendReceive("{\"url\":\"https://store.example/b\"}", "", "{}"));
            var secondId = (string)page.Expect("authStart")[3];

            page.Call("ctxsNative.SetResponse(" + JsonConvert.SerializeObject(new { id = "unknown", URLResponse = "x" }) + ")");
            page.Call("ctxsNative.SetResponse(" + JsonConvert.SerializeObject(new { id = secondId, URLResponse = "answer-b", errorCode = "AML_HTTP_FETCH_EXCEPTION" }) + ")");

            Assert.True(second.Wait(5000));
            Assert.Equal("answer-b", second.Result.Response);
            Assert.Equal("AML_HTTP_FETCH_EXCEPTION", second.Result.ErrorCode);
            Assert.False(first.Wait(300));

            aml.CleanExit();

            Assert.True(first.Wait(5000));
            Assert.Equal(nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED), first.Result.ErrorCode);
            Assert.Equal(nameof(AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED), aml.SendReceive("{}", "", "{}").ErrorCode);
        }
    }
}
