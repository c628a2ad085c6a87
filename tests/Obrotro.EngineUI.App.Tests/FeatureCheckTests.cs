/*
 * Tests how FeatureCheck.IsNewSettingsUIEnabled settles the new settings UI from the user's flag
 * value, policy values in both registry hives and a settings document in the GacsClientService
 * documents folder. The constructor points the native flag module at a library beside the test
 * binaries and gives GacsClientService a fresh temp folder. Each test then writes only the sources
 * it needs and asserts the result. Dispose removes the folder, the module key, both policy keys
 * and the flag value, so the next test starts with none of them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using LibGacsClientService.Net;
using Obrotro.Features;
using Xunit;

namespace Obrotro.EngineUI.App.Tests
{
    /// <summary>
    /// Whether the new settings UI is used: the feature flag (FeatureFlagHelper stand-in, fed by the
    /// user's flags), then machine policy, user policy, GACS, the coded default.
    /// </summary>
    public class FeatureCheckTests : IDisposable
    {
        private const string ModuleKey = @"Software\Obrotro\Receiver\Modules\FeatureFlagHelper.dll";
        private const string FlagsKey = @"SOFTWARE\Obrotro\Receiver\Feature";
        private const string PolicyKey = @"SOFTWARE\Policies\Obrotro\Settings";
        /// <summary>
        /// Formatting the GUID with "N" gives 32 hex digits and no hyphens, so every test instance
        /// gets its own folder; xUnit builds a new instance for each test, so the constructor and
        /// Dispose run around every test.
        /// </summary>
        private readonly string gacsDocuments = Path.Combine(Path.GetTempPath(), "gacs-" + Guid.NewGuid().ToString("N"));

        public FeatureCheckTests()
        {
            // Where the product finds the native flag module (the wrapper loads it once per process).
            using (RegistryKey module = Registry.CurrentUser.CreateSubKey(ModuleKey))
            {
                // BaseDirectory makes the path follow wherever the test binaries are run from; the
                // value is written before any test calls FeatureCheck.
                module.SetValue("X64", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libFeatureFlagHelper.so"));
            }

            // The static folder is replaced on every construction, so a settings document from an
            // earlier test can't be read; the folder itself is created only when SetGacsSetting
            // runs.
            GacsClientService.DocumentsFolder = gacsDocuments;
        }

        public void Dispose()
        {
            if (Directory.Exists(gacsDocuments))
            {
                Directory.Delete(gacsDocuments, true);
            }

            // Passing false stops DeleteSubKeyTree from throwing when the key is absent, so
            // Dispose works whichever keys the test created.
            Registry.CurrentUser.DeleteSubKeyTree(ModuleKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(PolicyKey, false);
            // Only the isNewSettingsUIEnabled value is deleted, and the flags key stays;
            // OpenSubKey returns null when the key is missing, which the null-conditional call
            // skips.
            using (RegistryKey flags = Registry.CurrentUser.OpenSubKey(FlagsKey, true))
            {
                flags?.DeleteValue("isNewSettingsUIEnabled", false);
            }
        }

        private static void SetFlag(string value)
        {
            using (RegistryKey flags = Registry.CurrentUser.CreateSubKey(FlagsKey))
            {
                flags.SetValue("isNewSettingsUIEnabled", value);
            }
        }

        /// <summary>
        /// SetValue infers the kind from the object: an int is stored as a DWord and a string as a
        /// string value, which lets a test store an unreadable policy such as "yes".
        /// </summary>
        private static void SetPolicy(RegistryKey hive, object value)
        {
            using (RegistryKey policy = hive.CreateSubKey(PolicyKey))
            {
                policy.SetValue("EnableNewSettingsUI", value);
            }
        }

        /// <summary>
        /// A store's settings document as the GACS client keeps it after a sync.
        /// </summary>
        private void SetGacsSetting(string settings)
        {
            Directory.CreateDirectory(gacsDocuments);
            // The file name is fixed, so a second call in the same test overwrites the first
            // document; settings is spliced in as raw JSON, so the caller passes JSON text.
            File.WriteAllText(Path.Combine(gacsDocuments, "config-0123456789abcdef.json"),
                "{\"settingType\":\"workspace\",\"customerId\":\"c\",\"settings\":" + settings + "}");
        }

        [Fact]
        public void GacsPreference_DecidesWhenNoPolicyIsSet_AndPolicyOverridesIt()
        {
            SetFlag("true");
            SetGacsSetting("{\"enableNewSettingsUI\":false}");
            Assert.False(FeatureCheck.IsNewSettingsUIEnabled());

            // A user policy of 1 now beats the GACS false and turns the result true.
            SetPolicy(Registry.CurrentUser, 1);
            Assert.True(FeatureCheck.IsNewSettingsUIEnabled());

            Registry.CurrentUser.DeleteSubKeyTree(PolicyKey);
            // Without a policy, a non-boolean GACS value is ignored, and the result falls to the
            // coded default, true when the flag is on.
            SetGacsSetting("{\"enableNewSettingsUI\":\"notabool\"}");
            Assert.True(FeatureCheck.IsNewSettingsUIEnabled());
        }

        [Fact]
        public void FlagOn_WithNothingConfigured_UsesTheCodedDefault()
        {
            SetFlag("true");
            Assert.True(FeatureCheck.IsNewSettingsUIEnabled());
        }

        [Fact]
        public void FlagOff_KeepsTheFeatureOff_WhateverThePolicySays()
        {
            SetFlag("false");
            // Machine policy 1 would enable the feature, but with the flag "false" the result
            // stays false.
            SetPolicy(Registry.LocalMachine, 1);
            Assert.False(FeatureCheck.IsNewSettingsUIEnabled());
        }

        [Fact]
        public void MachinePolicyWinsOverUserPolicy_AndAnyNonzeroValueEnables()
        {
            SetFlag("true");
            SetPolicy(Registry.LocalMachine, 0);
            SetPolicy(Registry.CurrentUser, 1);
            // Machine 0 decides before the user's 1 is looked at, giving false.
            Assert.False(FeatureCheck.IsNewSettingsUIEnabled());

            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey);
            SetPolicy(Registry.CurrentUser, 0);
            Assert.False(FeatureCheck.IsNewSettingsUIEnabled());
            // With only the user policy, 2 enables just as 1 would: any nonzero DWord counts as
            // on.
            SetPolicy(Registry.CurrentUser, 2);
            Assert.True(FeatureCheck.IsNewSettingsUIEnabled());
        }

        [Fact]
        public void UnreadableMachinePolicy_FallsThroughToTheUserPolicy()
        {
            SetFlag("true");
            // A string can't be read as the numeric policy, so the machine hive is passed over and
            // the user's 0 makes the result false.
            SetPolicy(Registry.LocalMachine, "yes");
            SetPolicy(Registry.CurrentUser, 0);
            Assert.False(FeatureCheck.IsNewSettingsUIEnabled());
        }
    }
}
