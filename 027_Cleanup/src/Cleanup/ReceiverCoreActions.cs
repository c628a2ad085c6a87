/*
 * Clears per-user settings. CleanUserConfig removes registry state and the local data folder,
 * choosing between a selective and a full registry wipe.
 * CleanConfigManagerUserStorageAndLastUpdatedTimeForGacs clears shared configuration files through
 * an SDK, tracing rather than throwing on failure.
 */
using System;
using Microsoft.Win32;
using Dazzle;
using Dazzle.ResourceProvider;
using Dazzle.Install;
using Dazzle.Logger;

namespace Cleanup
{
	public static class ReceiverCoreActions
	{
		public static void CleanUserConfig()
		{
            // The presence of this uninstall entry decides the mode. With it, only the listed
            // subkeys and values go and the rest of the key survives; without it, the whole key is
            // deleted.
            bool isPerUser = RegUtils.HasRegKey(false, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroOnlinePluginPackWeb");
            Tracer.CleanUp.Trace(@"ReceiverCore.CleanUserConfig isPerUser={0}", isPerUser);

            if (isPerUser)
            {
                // These three subkeys are removed wholesale, while the values below are deleted
                // one at a time from the key itself so its other values are kept.
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\CtxAccount", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\SR", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\Inventory", false);
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "EnableX1FTU");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ConnectivityStatusMessage");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "UpgradeDone");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNInstalled");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNIsFB");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNConnected");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "NetworkConnectivity");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PrimaryDomain");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "CertRootKey");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheck");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheckFlags");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedHorizontal");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterX");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedVertical");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterY");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ShowActiveApps");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "HideAddAccountOnRestart");
            }
            else
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver", false);
            }

            // These two deletions run in either mode, after the mode-specific deletes.
            RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle\SecurityKey", false);
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Obrotro\Receiver");
		}

        public static void CleanConfigManagerUserStorageAndLastUpdatedTimeForGacs()
        {
            try
            {
                // Initialisation must come before the delete call. An exception from either is
                // traced and swallowed, so the caller carries on.
                Dazzle.ConfigUtils.CWAShareConfigSdkInit("");
                Dazzle.ConfigUtils.DeleteSharedConfigFiles(true);
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Failed to clean CWA-ShareConfig SDK user storage");
            }
        }
	}
}
