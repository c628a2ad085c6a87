/*
 * Checks the auto-reconnecting auth connection against a running auth service: signing in to a
 * store through a request context, logging off, and passing cookies through with their attributes.
 * The constructor and Dispose set and remove a machine-wide retry count, so a missing service
 * fails at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Model.Authentication;
using Microsoft.Win32;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Dazzle.Model.Tests
{
    /// <summary>
    /// AuthManager connections and request contexts as the program uses them (the auto-reconnecting,
    /// traced wrappers over the SDK), against the AuthManager service stand-in.
    /// </summary>
    public class AuthManagerConnectionTests : IDisposable
    {
        private const string DazzleKey = @"Software\Obrotro\Dazzle";
        private const string StoreUrl = "https://store.example.test/Obrotro/Store/";

        public AuthManagerConnectionTests()
        {
            // No retries: a missing service fails at once instead of after 24 x 15 seconds.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DazzleKey))
            {
                key.SetValue("AuthManagerCreateConnectionRetries", "0");
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DazzleKey, true))
            {
                // key is null when the Dazzle key is missing; false keeps DeleteValue from
                // throwing when the value is already gone.
                key?.DeleteValue("AuthManagerCreateConnectionRetries", false);
            }
        }

        [Fact]
        public void RequestContext_SignsInToTheStore_AndItsHeadersCarryTheToken_UntilLogOff()
        {
            using (var connection = new AutoReconnectingAuthManagerConnection())
            {
                // Nothing is signed in for the store before the first request context.
                Assert.False(connection.IsLoggedOnToAuthService(StoreUrl));

                using (IAuthRequestContext context = connection.CreateRequestContext(StoreUrl, "Store", AuthenticationFlags.None))
                {
                    // Prepare signs in, after which the context gives one Authorization header
                    // with a bearer token and leaves the store URL as it is.
                    Assert.Equal(AuthenticationResult.Succeeded, context.Prepare());
                    Assert.StartsWith("Authorization: Bearer ", context.GetHeaders().Single());
                    Assert.Equal(StoreUrl, context.GetTranslatedUrl());
                }

                // The sign-in outlives the disposed context and lasts until LogOffAuthService.
                Assert.True(connection.IsLoggedOnToAuthService(StoreUrl));
                connection.LogOffAuthService(StoreUrl);
                Assert.False(connection.IsLoggedOnToAuthService(StoreUrl));
            }
        }

        [Fact]
        public void Cookies_GoThroughAuthManager_WithTheirFlagsExpiryAndSameSite()
        {
            var expires = new DateTime(2027, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            using (var connection = new AutoReconnectingAuthManagerConnection())
            {
                // Two cookies match the store's host, one through its parent domain .example.test
                // and one exactly; the third, for other.test, must not come back.
                connection.AddCookies(new List<Cookie>
                {
                    new Cookie { Name = "CtxsAuthId", Value = "abc", Domain = ".example.test", Path = "/", IsSecure = true, IsHttpOnly = true, Expires = expires, SameSite = CookieSameSite.FromString("Strict") },
                    new Cookie { Name = "Session", Value = "s", Domain = "store.example.test", Path = "/", IsSession = true },
                    new Cookie { Name = "Other", Value = "o", Domain = "other.test", Path = "/", IsSession = true },
                });

                List<Cookie> cookies = connection.GetCookiesForDomain("store.example.test");

                // Only the two matching cookies, in this order.
                Assert.Equal(new[] { "CtxsAuthId", "Session" }, cookies.Select(c => c.Name));
                Cookie auth = cookies[0];
                // Secure, HttpOnly, the expiry and SameSite survive the round trip; a cookie with
                // an expiry is not a session cookie.
                Assert.True(auth.IsSecure && auth.IsHttpOnly && !auth.IsSession);
                Assert.Equal(expires, auth.Expires);
                Assert.Equal("Strict", auth.SameSite.ToString());
                Assert.True(cookies[1].IsSession);
            }
        }
    }
}
