/*
 * Checks CWAHelper's registry lookups: finding the primary store and its service record, choosing
 * the app version from the uninstall keys, and reading the two installed-package flags. Every
 * value is written through RegistryScratch, which removes it and any emptied keys when xUnit
 * disposes the test instance.
 */
using System;
using Microsoft.Win32;
using TestSupport;
using UtilityDotNet;
using Xunit;

namespace UtilityDotNet.Tests
{
    public class StoreAndInstallTests : IDisposable
    {
        private const string SitesPath = @"Software\Obrotro\Dazzle\Sites\";
        private const string AccountsPath = @"SOFTWARE\Obrotro\Receiver\GalretiaAccount\";
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroOnlinePluginPackWeb";
        private readonly RegistryScratch registry = new RegistryScratch();

        public void Dispose() => registry.Dispose();

        [Fact]
        public void PrimaryStoreIsFoundThroughItsAccountAndServiceRecordId()
        {
            // Two stores are set up. Only utAccount2 is primary ("TRUE", in upper case), and its
            // subkey sr-bbb links it to store B, whose serviceRecordId is stored as "SR-BBB". Both
            // the flag and the id therefore match without regard to case.
            registry.Set(Registry.CurrentUser, SitesPath + "utStoreA", "serviceRecordId", "sr-aaa");
            registry.Set(Registry.CurrentUser, SitesPath + "utStoreA", "configUrl", "https://a.example.com/discovery");
            registry.Set(Registry.CurrentUser, SitesPath + "utStoreB", "serviceRecordId", "SR-BBB");
            registry.Set(Registry.CurrentUser, SitesPath + "utStoreB", "configUrl", "https://b.example.com/discovery");
            registry.Set(Registry.CurrentUser, AccountsPath + "utAccount1", "IsPrimary", "false");
            registry.Set(Registry.CurrentUser, AccountsPath + "utAccount1\\sr-aaa", "x", "1");
            registry.Set(Registry.CurrentUser, AccountsPath + "utAccount2", "IsPrimary", "TRUE");
            registry.Set(Registry.CurrentUser, AccountsPath + "utAccount2\\sr-bbb", "x", "1");
            registry.Set(Registry.CurrentUser, @"SOFTWARE\Obrotro\Receiver\SR\FtuUrl\sr-bbb", "Addr", "https://ftu.example.com/");
            var helper = new CWAHelper();

            Assert.Equal("https://b.example.com/discovery", helper.GetPrimaryStoreConfigUrl());
            // Looking up the lower-case id returns store B with its id in the stored casing.
            // FtuUrl comes from the separate SR\FtuUrl key.
            StoreInfo store = helper.GetStoreInfoForServiceRecordId("sr-bbb");
            Assert.Equal("utStoreB", store.StoreId, ignoreCase: true);
            Assert.Equal("SR-BBB", store.serviceRecordId);
            Assert.Equal("https://ftu.example.com/", store.FtuUrl);
            // An unknown id still returns a StoreInfo object, but its configUrl is null.
            Assert.Null(helper.GetStoreInfoForServiceRecordId("sr-none").configUrl);
        }

        [Fact]
        public void AppVersionComesFromMachineInstallBeforeUserInstall()
        {
            var helper = new CWAHelper();
            // With only the per-user uninstall key, its version is used and the app does not count
            // as installed by an administrator.
            registry.Set(Registry.CurrentUser, UninstallPath, "DisplayVersion", "24.1.0.1");
            Assert.Equal("24.1.0.1", helper.GetAppVersionForWindows());
            Assert.False(helper.IsCWAInstalledByAdmin());

            // Adding the machine key overrides the user version and makes IsCWAInstalledByAdmin
            // return true.
            registry.Set(Registry.LocalMachine, UninstallPath, "DisplayVersion", "25.2.0.7");
            Assert.Equal("25.2.0.7", helper.GetAppVersionForWindows());
            Assert.True(helper.IsCWAInstalledByAdmin());
        }

        /// <summary>
        /// " True " counts as true, so the value is trimmed and compared without regard to case.
        /// "1" and "yes" do not count as true.
        /// </summary>
        [Theory]
        [InlineData(" True ", "true", InstalledPackages.ALL)]
        [InlineData("true", "1", InstalledPackages.CEBOnly)]
        [InlineData(null, "TRUE", InstalledPackages.CWAOnly)]
        [InlineData("yes", null, InstalledPackages.None)]
        public void InstalledPackagesFollowTheTwoFlags(string ceb, string cwa, InstalledPackages expected)
        {
            // A null value leaves that flag unset. The CEB flag is read from the current user and
            // the CWA flag from the local machine.
            if (ceb != null) registry.Set(Registry.CurrentUser, @"SOFTWARE\Obrotro", "IsCEBInstalled", ceb);
            if (cwa != null) registry.Set(Registry.LocalMachine, @"SOFTWARE\Obrotro", "IsCWAInstalled", cwa);

            Assert.Equal(expected, new CWAHelper().GetInstalledPackages());
        }
    }
}
