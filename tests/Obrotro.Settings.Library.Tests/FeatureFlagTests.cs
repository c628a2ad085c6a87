/*
 * Checks how FeatureFlag.Production settles IsEnabled. A boolean value under the machine policy
 * key beats one under the user policy key, which in turn beats the delegate passed in. Values that
 * do not read as booleans are skipped at either level. Each test writes only under PolicyKey, and
 * Dispose clears that subtree in both hives, so every test starts with no policy values.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Obrotro.Settings.Library.Tests
{
    /// <summary>
    /// Feature flags: machine policy, then user policy, then the flag source.
    /// </summary>
    public class FeatureFlagTests : IDisposable
    {
        private const string PolicyKey = @"SOFTWARE\Policies\Obrotro\ICA Client\SettingsLibraryTests";

        /// <summary>
        /// Runs after every test. The false argument makes a missing subtree no error, so a test
        /// that never created a key still disposes without throwing.
        /// </summary>
        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(PolicyKey, false);
        }

        [Fact]
        public void Production_MachinePolicyWins_ThenUserPolicy_ThenTheFlagSource()
        {
            Assert.True(new FeatureFlag.Production("SettingsLibraryTests", "Feature", () => true).IsEnabled);

            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(PolicyKey))
            {
                // A string "false" in the user hive is enough to turn off a flag whose delegate
                // returns true.
                user.SetValue("Feature", "false");
            }

            Assert.False(new FeatureFlag.Production("SettingsLibraryTests", "Feature", () => true).IsEnabled);

            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                // A DWORD 1 in the machine hive then overrides both the user's "false" and a
                // delegate that returns false.
                machine.SetValue("Feature", 1, RegistryValueKind.DWord);
            }

            Assert.True(new FeatureFlag.Production("SettingsLibraryTests", "Feature", () => false).IsEnabled);
        }

        [Fact]
        public void Production_IgnoresPolicyValuesThatAreNotBooleans()
        {
            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                // Neither DWORD 2 nor the string "maybe" reads as a boolean, so both levels are
                // passed over and the result follows the delegate: true, then false.
                machine.SetValue("Feature", 2, RegistryValueKind.DWord);
            }

            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(PolicyKey))
            {
                user.SetValue("Feature", "maybe");
            }

            Assert.True(new FeatureFlag.Production("SettingsLibraryTests", "Feature", () => true).IsEnabled);
            Assert.False(new FeatureFlag.Production("SettingsLibraryTests", "Feature", () => false).IsEnabled);
        }
    }
}
