using System;
using Microsoft.Win32;
using TestSupport;
using UtilityDotNet;
using Xunit;

namespace UtilityDotNet.Tests
{
    /// <summary>
    /// The desktop-lock policy, read by DesktopLockConfigHelper (the settings library's caller)
    /// and by CWAHelper. Tests run as root, whom Mono counts as an administrator.
    /// </summary>
    public class DesktopLockTests : IDisposable
    {
        private const string PolicyPath = @"Software\Policies\Obrotro";
        private const string XenDesktopPath = @"Software\Obrotro\XenDesktop";
        private readonly RegistryScratch registry = new RegistryScratch();

        public void Dispose() => registry.Dispose();

        private void SetPolicy(object machineAllow, object fsoMode, object allStandardUsers, object user)
        {
            if (machineAllow != null) registry.Set(Registry.LocalMachine, PolicyPath, "AllowDesktopLockOnMachine", machineAllow);
            if (fsoMode != null) registry.Set(Registry.LocalMachine, XenDesktopPath, "FSOMode", fsoMode);
            if (allStandardUsers != null) registry.Set(Registry.LocalMachine, PolicyPath, "EnableDesktopLockForAllStandardUsers", allStandardUsers);
            if (user != null) registry.Set(Registry.CurrentUser, PolicyPath, "EnableDesktopLockForUser", user);
        }

        [Fact]
        public void DesktopLockIsEnabledByMachineAndUserPolicy()
        {
            SetPolicy(1, null, null, 1);

            bool enabled = new DesktopLockConfigHelper.DesktopLockConfigHelper().IsDesktopLockEnabled(out string info, 0);

            Assert.True(enabled);
            Assert.Equal("isDesktopLockAllowedOnMachine:True,isDesktopLockEnabledForAllStandardUsers:,isDesktopLockEnabledForCurrentUser:True,isStandardUser:False,isDesktopLockEnabled:True", info);
        }

        [Theory]
        [InlineData(null, 1, null, 1, true)]            // FSOMode alone allows the machine
        [InlineData(0, null, null, 1, false)]           // machine not allowed: the user value cannot turn it on
        [InlineData(1, null, 1, 0, false)]              // the user value wins over the standard-users value
        [InlineData(1, null, 1, null, false)]           // the standard-users value does not apply to an administrator
        [InlineData("yes", null, null, 1, false)]       // an unreadable machine value counts as not set
        [InlineData("True", null, null, "False", false)]
        public void PolicyPrecedence(object machineAllow, object fsoMode, object allStandardUsers, object user, bool expected)
        {
            SetPolicy(machineAllow, fsoMode, allStandardUsers, user);

            Assert.Equal(expected, new DesktopLockConfigHelper.DesktopLockConfigHelper().IsDesktopLockEnabled(out _, 0));
            Assert.Equal(expected, new CWAHelper().IsDesktopLockEnabled(0));
            Assert.Equal(expected, new CWAHelper().IsDesktopLockEnabled(out _, 0));
        }
    }
}
