/*
 * Checks ToastHelper in two steps. GetUserPreference reads the UserPreferences JSON from the
 * user's Dazzle registry key, and GetG11nFormatterString replaces {{date:...}} and {{number:...}}
 * placeholders. It formats them with those preferences, or with the current culture when the
 * preferences are null. The constructor sets the culture to en-US so the expected strings hold on
 * any machine. Dispose restores the culture and deletes the value.
 */
using System;
using System.Globalization;
using System.Threading;
using Dazzle.BaseClassLibrary.Registry;
using Microsoft.Win32;
using Xunit;

namespace ToastNotificationLibrary.Tests
{
    /// <summary>
    /// The toast text: a server message formatted with the user's preferences from the registry.
    /// </summary>
    public class ToastTextTests : IDisposable
    {
        private const string DazzleKey = @"SOFTWARE\Obrotro\Dazzle";
        /// <summary>
        /// Captured at construction, before the constructor changes the culture, so Dispose can
        /// restore it.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public ToastTextTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DazzleKey, true))
            {
                key?.DeleteValue("UserPreferences", false);
            }
        }

        private static void SetUserPreferences(string json)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DazzleKey))
            {
                key.SetValue("UserPreferences", json);
            }
        }

        [Fact]
        public void ToastText_UsesTheUsersDateFormatFromTheRegistry()
        {
            SetUserPreferences("{ \"dataFormats\": { \"dateFormat\": \"yyyy/MM/dd\" } }");

            var preferences = ToastHelper.GetUserPreference(new SystemRegistry());
            string text = ToastHelper.GetG11nFormatterString("Maintenance on {{date:2026-12-24T12:00:00Z}}, {{number:1234.5}} users", preferences);

            // The date follows the preferred yyyy/MM/dd. The number has no preference and uses
            // en-US grouping: 1234.5 becomes 1,234.5.
            Assert.Equal("Maintenance on 2026/12/24, 1,234.5 users", text);
        }

        [Fact]
        public void ToastText_WithoutPreferences_UsesTheCulture_AndABadMessageIsShownAsItCame()
        {
            SetUserPreferences("{ \"other\": {} }");

            // JSON with no dataFormats section yields null preferences.
            Assert.Null(ToastHelper.GetUserPreference(new SystemRegistry()));
            Assert.Equal("Due 12/24/2026", ToastHelper.GetG11nFormatterString("Due {{date:2026-12-24T12:00:00Z}}", null));
            // A date placeholder whose value does not parse is left exactly as written.
            Assert.Equal("Due {{date:tomorrow}}", ToastHelper.GetG11nFormatterString("Due {{date:tomorrow}}", null));
        }
    }
}
