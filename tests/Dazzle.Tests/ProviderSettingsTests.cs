/*
 * Checks ProviderSettings against a registry key unique to each test: how values override
 * defaults, when they are read, when setters write back, and how start menu folders are cleaned
 * and kept out of Startup.
 */
using System;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Tests
{
    public class ProviderSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own GUID-named key.
        /// </summary>
        private readonly string keyPath = @"Software\ObrotroTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(@"Software\ObrotroTests"))
            {
                // The shared parent is deleted only once no test key is left under it.
                if (parent != null && parent.SubKeyCount == 0)
                {
                    Registry.CurrentUser.DeleteSubKey(@"Software\ObrotroTests", false);
                }
            }
        }

        /// <summary>
        /// A leading Startup segment, in any case, gets an underscore, while Startupper is a
        /// different name and stays. Surrounding spaces, .. segments and stray backslashes are
        /// dropped, so " \..\Apps\ " becomes Apps.
        /// </summary>
        [Theory]
        [InlineData(@"Startup\Apps", @"_Startup\Apps")]
        [InlineData("startup", "_startup")]
        [InlineData("Startupper", "Startupper")]
        [InlineData(@" \..\Apps\ ", "Apps")]
        [InlineData(@"Apps\..\Tools", @"Apps\Tools")]
        public void StartMenuFoldersAreSanitizedAndKeptOutOfStartup(string folder, string expected)
        {
            Assert.Equal(expected, ProviderSettings.EnsureDirectoryIsNotUnderStartup(folder));
        }

        [Fact]
        public void StoreKeyValuesOverrideDefaultsAndAreReadOnceUntilReInit()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // Values are stored as text, and "false" turns the setting off.
                key.SetValue("AutoInstallSubscribedApps", "false");
                key.SetValue("startMenuDir", @"Startup\Work");
            }

            var settings = new ProviderSettings(keyPath);

            Assert.False(settings.AutoInstallSubscribedApps);
            // Unset in the key, so the default true holds.
            Assert.True(settings.AutoRemoveUnsubscribedApps);
            // startMenuDir passes through the same Startup rule.
            Assert.Equal(@"_Startup\Work", settings.StartMenuRootUnderPrograms);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                key.SetValue("AutoInstallSubscribedApps", "true");
            }

            // Still false, because values are read once at construction; ReInit reads the key
            // again.
            Assert.False(settings.AutoInstallSubscribedApps);
            settings.ReInit(keyPath);
            Assert.True(settings.AutoInstallSubscribedApps);
        }

        [Fact]
        public void SettersPersistOnlyWhenTheStoreKeyExists()
        {
            Registry.CurrentUser.CreateSubKey(keyPath).Dispose();
            // With the key present, the setter writes the text True, which a new instance reads
            // back.
            var settings = new ProviderSettings(keyPath) { HideStore = true };
            var unkeyed = new ProviderSettings(keyPath + @"\missing") { HideStore = true };

            Assert.Equal("True", Registry.CurrentUser.OpenSubKey(keyPath).GetValue("HideStore"));
            Assert.True(new ProviderSettings(keyPath).HideStore);
            // A missing key is not created, and the value is kept only in that instance.
            Assert.Null(Registry.CurrentUser.OpenSubKey(keyPath + @"\missing"));
            Assert.True(unkeyed.HideStore);
        }

        /// <summary>
        /// Text naming a status is parsed; unknown text falls back to configDone.
        /// </summary>
        [Theory]
        [InlineData("RequiresAuth", StoreConfigurationStatus.RequiresAuth)]
        [InlineData("nonsense", StoreConfigurationStatus.configDone)]
        public void StoreConfigurationStatusIsParsedFromTheStoreKey(string text, StoreConfigurationStatus expected)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("storeConfigurationStatus", text);
            }

            var settings = new ProviderSettings(keyPath);
            // UseCategoryAsStartMenuPath is unset and defaults to true.
            Assert.True(settings.UseCategoryAsStartMenuPath);

            Assert.Equal(expected, settings.StoreConfigurationStatus);
        }
    }
}
