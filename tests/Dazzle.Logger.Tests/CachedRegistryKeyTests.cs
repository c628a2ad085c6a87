/*
 * Checks CachedRegistryKey, which reads a registry key's value names when created and answers
 * GetValue from them, falling back to the given default when the name or the key is missing.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Logger.Tests
{
    public class CachedRegistryKeyTests : IDisposable
    {
        private const string TestKey = @"Software\Obrotro\DazzleLoggerTests";

        public void Dispose()
        {
            // false means no exception when a test left nothing behind.
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }

        [Fact]
        public void GetValue_MatchesTrimmedNamesIgnoringCase_AndOnlyTheNamesReadAtCreation()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestKey))
            {
                key.SetValue(" Level ", 4, RegistryValueKind.DWord);
            }

            using (var cached = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(TestKey, true)))
            {
                cached.Key.SetValue("Added", "later");

                // The stored name " Level " is trimmed and matched without case, so "level" finds
                // 4; the asked name is not trimmed, so "level " misses.
                Assert.Equal(4, cached.GetValue("level", 0));
                Assert.Equal(0, cached.GetValue("level ", 0));
                // Added after creation, so the cache doesn't have it.
                Assert.Equal("none", cached.GetValue("Added", "none"));
            }
        }

        [Fact]
        public void AMissingKey_GivesTheDefault_AndDisposeClosesTheKeyOnce()
        {
            using (var missing = new CachedRegistryKey(null))
            {
                Assert.Equal("default", missing.GetValue("Level", "default"));
            }

            Registry.CurrentUser.CreateSubKey(TestKey).Close();
            var cached = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(TestKey));
            // A second Dispose is harmless; afterwards Key is null and reads give the default.
            cached.Dispose();
            cached.Dispose();

            Assert.Null(cached.Key);
            Assert.Equal(1, cached.GetValue("Level", 1));
        }
    }
}
