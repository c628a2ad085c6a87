/*
 * Removes what the self-service plugin left for the current user: registered apps, matching
 * shortcuts and uninstall entries, file type associations, caches, settings, account
 * configurations and a key pair. Each public method is a separate cleanup step, and most
 * operations catch and trace their own exceptions so one failure does not stop the others.
 * RemoveSSPApps_Clean uninstalls through the installer API. RemoveSSPApps_Dirty removes leftovers,
 * building one shared list of shortcut files across its blocks and deleting them only after the
 * registry pass. FileUtils does the folder deletion, so its protected-folder list applies here
 * too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Dazzle;
using Dazzle.ResourceProvider;
using Dazzle.Logger;
using System.IO;
using Dazzle.Install;
using Dazzle.Install.Env;
using Dazzle.BaseClassLibrary.Shims;
using Shared;

namespace Cleanup
{
	public static class SSPActions
	{
        /// <summary>
        /// Removes default file type associations whose handler entries start with the fixed prefix
        /// passed below.
        /// </summary>
        public static void CleanDefaultFTA()
        {
            CleanFTAByPrefix("DazzleDefaultFTA");
        }

        /// <summary>
        /// Works in two passes. First, for each extension found by the registry scan, it deletes
        /// the HKCU choice value and asks the installer to remove associations for the prefix. Then
        /// it deletes every HKCU Software\Classes subkey whose name starts with the prefix,
        /// ignoring case. A failure on one extension or one subkey is traced and the loop
        /// continues.
        /// </summary>
        private static void CleanFTAByPrefix(string prefix)
        {
            Dazzle.Install.Installer installer = new Dazzle.Install.Installer();

            // Try very hard to delete the fta - sometimes permissions are such that we can't find the dazzlde-specific entry, but
            // there's an entry we can override. - worst case, we check if associated with us and unselect it.

            foreach (string extension in InstallUtils.ScanRegistryForDefaultFTAs())
            {
                try
                {
                    // remove the default if it is selected
                    RegUtils.DeleteHKCUValue(@"Software\Classes\" + extension, "DazzleFTAChoice");
                    // The choice value is removed before the association, and a failure in either
                    // skips only this extension.
                    installer.RemoveFileTypeAssociationByPrefix(extension, prefix);
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "failed to remove default fta for : {0}", extension);
                    continue;
                }
            }

            using (Tracer.CleanUp.Block("Scan Registry for Default FTA handler progid"))
            {
                try
                {
                    using (var currentUserClasses = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
                    {
                        // GetSubKeyNames returns an array taken before any deletion, so removing
                        // keys inside the loop does not disturb the enumeration.
                        foreach (var subKey in currentUserClasses.GetSubKeyNames())
                        {
                            if (subKey.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    currentUserClasses.DeleteSubKeyTree(subKey);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.CleanUp.Error(ex, "Error - ignore");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Error - ignore");
                }
            }

        }

        public static void UpdateShell()
        {
            InstallUtils.NotifyShellOfUpdate();
        }

		/// <summary>
		/// Collects every app under two HKCU keys that carries an ID value, then removes its
		/// offline package where that applies and uninstalls it. Two lists hold the full key name
		/// and the path below HKCU for the same app, added as a pair, so index n refers to the same
		/// app in each. An exception outside the per-app try blocks ends the whole step and is
		/// traced once.
		/// </summary>
		public static void RemoveSSPApps_Clean()
		{
			try
			{
				using (Tracer.CleanUp.Block("CleanPrograms"))
				{
                    IList<string> allprogsrid = new List<string>();
                    IList<string> allprogsreg = new List<string>();

                    using (Microsoft.Win32.RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                    {
                        if (rk != null)
                        {
                            foreach (string subkeyname in rk.GetSubKeyNames())
                            {
                                using (RegistryKey app = rk.OpenSubKey(subkeyname))
                                {
                                    if (app == null)
                                    {
                                        Tracer.CleanUp.Trace("Failed to open key {0}, ignore", subkeyname);
                                        continue;
                                    }

                                    string id = (string)app.GetValue(@"ObrotroID");
                                    if (id != null)
                                    {
                                        Tracer.CleanUp.Trace("Found app {0}", id);
                                        Tracer.CleanUp.Trace(" add to cleanup list");

                                        allprogsrid.Add(app.Name);
                                        // Example: a Name of
                                        // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\app1,
                                        // minus the 17-character root name and its backslash,
                                        // gives
                                        // Software\Microsoft\Windows\CurrentVersion\Uninstall\app1.
                                        allprogsreg.Add(app.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                    }
                                }
                            }
                        }
                    }

                    // The same scan runs over a second key. Matches here are appended after those
                    // from the uninstall key, with no check against them.
                    using (Microsoft.Win32.RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Native", true))
                    {
                        if (rk != null)
                        {
                            foreach (string subkeyname in rk.GetSubKeyNames())
                            {
                                using (RegistryKey app = rk.OpenSubKey(subkeyname))
                                {
                                    if (app == null)
                                    {
                                        Tracer.CleanUp.Trace("Failed to open key {0}, ignore", subkeyname);
                                        continue;
                                    }

                                    string id = (string)app.GetValue(@"ObrotroID");
                                    if (id != null)
                                    {
                                        Tracer.CleanUp.Trace("Found app {0}", id);
                                        Tracer.CleanUp.Trace(" add to cleanup list");

                                        allprogsrid.Add(app.Name);
                                        allprogsreg.Add(app.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                    }
                                }
                            }
                        }
                    }

                    Control.RunBlock("rade", "Remove rade app packages", () =>
                    {
                        for (int n = 0; n < allprogsreg.Count; n++)
                        {
                            // Only apps that the installer reports as deployed this way, by their
                            // relative registry path, get the offline delete, which takes the full
                            // key name.
                            if (Dazzle.Install.Env.Installer.GetRadeDeployApp_ByReg(allprogsreg[n]))
                            {
                                try
                                {
                                    RadePnaDLL.RadePNA_OfflineAppDelete(allprogsrid[n]);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.CleanUp.Error(ex, "rade cleanup (ignore)");
                                }
                            }
                        }
                    });

					// Set before any uninstall runs and not restored in this method.
					Dazzle.Config.ConfigMgrSupportEnabled = false;

                    for (int n = 0; n < allprogsreg.Count; n++)
                    {
                        try
                        {
                            // Each app is uninstalled through a resource built from its full key
                            // name and relative registry path. A failure is traced and the next
                            // app is still tried.
                            InstallAPI.Uninstall(new LocalResource(null, allprogsrid[n], Dazzle.Model.SubscriptionState.Subscribed, "name", "desc", null, null, allprogsreg[n], null, false, false, null, null, null, false, null, 0));
                        }
                        catch (Exception ex)
                        {
                            Tracer.CleanUp.Error(ex, "Error uninstalling {0}", allprogsreg[n]);
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				Tracer.CleanUp.Error(ex, "Error during cleanup");
			}
		}

		/// <summary>
		/// Do some "final" clean operations - this stuff should be done for us anyway - but this is the place to 
		/// delete unresolved registry settings, folders that we can't remove (because the shell is locking them)
		/// or any other things.
		/// </summary>
		public static void RemoveSSPApps_Dirty()
		{
			// Shortcut paths from the listing block and from CleanupStartupGroup accumulate here.
			// The files are deleted only after the registry entries go, and the final block then
			// removes whole folders.
			IList<string> filesToDelete = new List<string>();

			Control.RunBlock("shortcuts_dirty", "List shortcuts for removal", () =>
			{
				// A shortcut is marked for deletion when its resolved target lies directly in the
				// stub or store folder, when it launches SelfService.exe with a launch or
				// recent-action argument, or when it targets pnagent.exe under the client folder.
				// Anything else, and any shortcut that throws while being read, is skipped.
				foreach (IShortcut shortcut in ListAllShortcutsForPotentialRemoval())
				{
					try
					{
						// When the target path is empty, the icon location is used as the target instead.
						string t = shortcut.TargetPath;
						if (string.IsNullOrEmpty(t))
							t = shortcut.IconLocation;

						if (string.IsNullOrEmpty(t))
						{
							continue;
						}

						t = Utils.ExpandEnvironmentVariables(t);
						// Only the immediate folder is compared. Example: C:\stubs\a.exe gives
						// C:\stubs and can match, while C:\stubs\x\a.exe gives C:\stubs\x and does
						// not.
						string thisTargetDir = Path.GetDirectoryName(t);

						if (string.IsNullOrEmpty(thisTargetDir))
							continue;

						if (thisTargetDir.Equals(Dazzle.Config.CommonStubDirectory, StringComparison.OrdinalIgnoreCase))
						{
							Tracer.CleanUp.Trace(@"Delete SSP Stub shortcut {0}", shortcut.Location);
							filesToDelete.Add(shortcut.Location);
						}
						else if (thisTargetDir.Equals(Dazzle.Config.AnthemStoreDirectory, StringComparison.OrdinalIgnoreCase))
						{
							Tracer.CleanUp.Trace(@"Delete SSP Stub shortcut {0}", shortcut.Location);
							filesToDelete.Add(shortcut.Location);
						}
						else if (shortcut.TargetPath.EndsWith(@"SelfService.exe", StringComparison.InvariantCultureIgnoreCase)
							&& (shortcut.Arguments.CustomStartsWith(@"-launch", StringComparison.Ordinal)
							|| shortcut.Arguments.StartsWith("-openRecentAction", StringComparison.OrdinalIgnoreCase)))
						{
							Tracer.CleanUp.Trace(@"Delete SSP stubless shortcut {0}", shortcut.Location);
							filesToDelete.Add(shortcut.Location);
						}
						else if (shortcut.TargetPath.EndsWith(@"\obrotro\ica client\pnagent.exe", StringComparison.InvariantCultureIgnoreCase))
						{
							Tracer.CleanUp.Trace(@"Delete PNA (receiver 3.4) stubless shortcut {0}", shortcut.Location);
							filesToDelete.Add(shortcut.Location);
						}
						else
						{
							Tracer.CleanUp.Trace(TraceKind.Background, "Skip shortcut {0}->{1}", shortcut.Location, t);
							continue;
						}
					}
					catch (Exception ex)
					{
						Tracer.CleanUp.Error(ex, "Reading shortcut (skip)");
					}
				}
			});

            Control.RunBlock("startupgroup_dirty", "Clean Startup Group", () =>
            {
                CleanupStartupGroup(filesToDelete);
            });

			Control.RunBlock("appregistry_dirty", "Clean app entries from registry", () =>
			{
				// Names are collected first and deleted in a second loop, so the key is not
				// changed while its subkeys are listed. Here an empty ID counts as absent, unlike
				// in RemoveSSPApps_Clean.
				using (Microsoft.Win32.RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
				{
					if (rk != null)
					{
						IList<string> subkeystocull = new List<string>();
						foreach (string subkeyname in rk.GetSubKeyNames())
						{
							bool iscitrixapp = false;
							using (RegistryKey app = rk.OpenSubKey(subkeyname))
							{
								if (app == null)
								{
									Tracer.CleanUp.Trace("Failed to open sub key {0}", subkeyname);
								}
								else
								{
									iscitrixapp = !string.IsNullOrEmpty((string)app.GetValue(@"ObrotroID"));
								}
							}

							if (iscitrixapp)
							{
								subkeystocull.Add(subkeyname);
							}
						}

						foreach (string String in subkeystocull)
						{
							Tracer.CleanUp.Trace(@"Delete reg key for " + String);
							try
							{
								rk.DeleteSubKeyTree(String);
							}
							catch (Exception ex)
							{
								Tracer.CleanUp.Error(ex, "Error deleting reg key, ignore");
							}
						}
					}
				}
			});

            // The all-users and current-user Start menu and Programs folders, passed to
            // RemoveEmptyParentFoldersAbove along with each shortcut's folder.
            string[] aswls = { Utils.GetAllUsersStartMenuDir(),
                               Utils.GetAllUsersProgramsDir(),
                               Utils.GetCurrentUserStartMenuDir(),
                               Utils.GetCurrentUserProgramsDir()};

			foreach (string fileToDelete in filesToDelete)
			{
				Tracer.CleanUp.Trace("Remove file " + fileToDelete);
				try
				{
                    string dir = Path.GetDirectoryName(fileToDelete);

					// SafeDeleteFile swallows its own errors, so the catch here covers the path
					// and parent-folder calls.
					FileUtils.SafeDeleteFile(fileToDelete);

                    Dazzle.Install.Uninstaller.RemoveEmptyParentFoldersAbove(dir, aswls);
				}
				catch (Exception ex)
				{
					Tracer.CleanUp.Error(ex, "Error removing file, ignore");
				}
			}

            Control.RunBlock("sspdirectories_dirty", "Remove Directories", () =>
            {
                // Runs last, after the shortcuts pointing into these folders are gone. Each folder
                // still honours FileUtils' protected list, and this second FTA pass uses a broader
                // prefix than CleanDefaultFTA.
                FileUtils.SafeDeleteDirectory(Dazzle.Config.AnthemStoreDirectory);
                CleanFTAByPrefix("Dazzle.");
                FileUtils.SafeDeleteDirectory(Dazzle.Config.BatchFileDir);
                FileUtils.SafeDeleteDirectory(@"%APPDATA%\obrotro\dazzle");
            });
		}

        /// <summary>
        /// Adds to the shared list each top-level Startup shortcut whose target is
        /// selfserviceplugin.exe directly inside one of four install folders, ignoring case.
        /// Example: a target of %LOCALAPPDATA%\...\SelfService\Program Files\SelfServicePlugin.exe
        /// expands to a folder equal to the local-app-data entry with a matching file name, so its
        /// shortcut path is added.
        /// </summary>
        private static void CleanupStartupGroup(IList<string> filesToDelete)
        {
            string startupGroupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            IEnumerable<IShortcut> shortcuts = Shortcuts.GetShortcuts(startupGroupFolderPath, System.IO.SearchOption.TopDirectoryOnly);

            string storefrontPNAFolder = Utils.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Obrotro\SelfService\Program Files");
            string sspPFFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Obrotro\SelfServicePlugin";
            // The same Program Files path rewritten to its (x86) form, so that location is checked
            // too.
            string sspx86Folder = sspPFFolder.Replace("Program Files", "Program Files (x86)");

            IList<string> ourFolders = new string[] { Dazzle.Config.AnthemInstallDirectory, storefrontPNAFolder, sspPFFolder, sspx86Folder };

            foreach (IShortcut shortcut in shortcuts)
            {
                string targetPath = shortcut.TargetPath;
                if (string.IsNullOrEmpty(targetPath))
                {
                    // PNA-Shortcuts won't have targetpath, in that unlikely case, skip
                    continue;
                }

                targetPath = Utils.ExpandEnvironmentVariables(targetPath);
                string thisTargetDir = Path.GetDirectoryName(targetPath);
                string thisTargetFile = Path.GetFileName(targetPath);

                if (ourFolders.Contains(thisTargetDir, StringComparer.OrdinalIgnoreCase) &&
                        thisTargetFile.Equals("selfserviceplugin.exe", StringComparison.OrdinalIgnoreCase))
                {
                    filesToDelete.Add(shortcut.Location);
                }
            }
        }

        /// <summary>
        /// Combines shortcuts from the current user's Start menu (SpecialFolder.StartMenu is per
        /// user) and Quick Launch, both searched recursively, with the desktop. The desktop is
        /// searched recursively unless the config flag limits it to the top folder. Concat is lazy,
        /// so the three sequences are read only as the caller enumerates.
        /// </summary>
        private static IEnumerable<IShortcut> ListAllShortcutsForPotentialRemoval()
        {
            string startMenuAllUsers = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string quickLaunchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch");

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            IEnumerable<IShortcut> startmenuicons = Shortcuts.GetShortcuts(startMenuAllUsers, SearchOption.AllDirectories);
            IEnumerable<IShortcut> quicklaunchicons = Shortcuts.GetShortcuts(quickLaunchPath, SearchOption.AllDirectories);

            IEnumerable<IShortcut> desktopIcons = Shortcuts.GetShortcuts(desktop, Dazzle.Config.FetchDesktopShortcutsInTopDirectoryOnly
                    ? SearchOption.TopDirectoryOnly
                    : SearchOption.AllDirectories);
            return startmenuicons.Concat(quicklaunchicons).Concat(desktopIcons);
        }

        //delete backup registry files after upgrade
        public static void RemoveLegacyFiles()
        {
            // Only top-level files in the store folder are checked. A name must start with Backup-
            // and end with .xml, ignoring case, so backup-1.XML matches but Backup.xml does not.
            // Any listing error ends the scan and is traced.
            if (!Directory.Exists(Dazzle.Config.AnthemStoreDirectory))
            {
                return;
            }

            try
            {
                string[] files = Directory.GetFiles(Dazzle.Config.AnthemStoreDirectory);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);

                    if (name.StartsWith("Backup-", StringComparison.OrdinalIgnoreCase)
                        && name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        FileUtils.SafeDeleteFile(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "deleting file");
            }
        }

        /// <summary>
        /// Opens HKCU Software\Classes for writing and hands it to CleanClasses for a full
        /// recursive sweep.
        /// </summary>
        public static void RemoveFTA_Dirty()
        {
            using (Microsoft.Win32.RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
            {
                CleanClasses(rk);
            }
        }

        /// <summary>
        /// Sweeps depth-first. A subkey whose name contains the marker word, compared in lower
        /// case, is deleted with its whole tree and not entered; every other subkey is opened for
        /// writing and swept the same way. Each value is then deleted if its name contains the
        /// marker or, for string values only, its data does. Deletions and their failures go to the
        /// console; open and sweep errors go to the tracer.
        /// </summary>
        private static void CleanClasses(Microsoft.Win32.RegistryKey rk)
        {
            try
            {
                foreach (string subkey in rk.GetSubKeyNames())
                {
                    if (subkey.ToLowerInvariant().Contains("dazzle"))
                    {
                        Console.Out.WriteLine("- Remove key " + rk.Name + @"\" + subkey);
                        try
                        {
                            rk.DeleteSubKeyTree(subkey);
                        }
                        catch (Exception)
                        {
                            Console.Out.WriteLine("! failed to delete sub key");
                        }

                        continue;
                    }

                    try
                    {
                        using (Microsoft.Win32.RegistryKey child = rk.OpenSubKey(subkey, true))
                        {
                            if (child != null)
                            {
                                CleanClasses(child);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.CleanUp.Error(ex, "Opening registry " + rk.Name + @"\" + subkey);
                    }
                }
                foreach (string val in rk.GetValueNames())
                {
                    if (val.ToLowerInvariant().Contains("dazzle"))
                    {
                        Console.Out.WriteLine("- Remove " + rk.Name + @"\" + val);
                        try
                        {
                            rk.DeleteValue(val);
                        }
                        catch (Exception)
                        {
                            Console.Out.WriteLine("! failed to delete value");
                        }

                        continue;
                    }

                    // The as-cast yields null for DWORD, binary, multi-string and other non-string
                    // data, so those values are never inspected.
                    string value = rk.GetValue(val) as string;
                    if (value != null)
                    {
                        if (value.ToLowerInvariant().Contains("dazzle"))
                        {
                            Console.Out.WriteLine("- Remove " + rk.Name + @"\" + val);
                            try
                            {
                                rk.DeleteValue(val);
                            }
                            catch (Exception)
                            {
                                Console.Out.WriteLine("! failed to delete value");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Cleaning registry " + rk.Name);
            }
        }

        /// <summary>
        /// Deletes the five configured cache, temp and app data folders. Each call expands the
        /// path, honours protected folders and swallows failures.
        /// </summary>
        public static void RemoveCachedData()
        {
            FileUtils.SafeDeleteDirectory(Dazzle.Config.CacheDirectory);
            FileUtils.SafeDeleteDirectory(Dazzle.Config.RawCacheDir);
            FileUtils.SafeDeleteDirectory(Dazzle.Config.ImageCacheDir);
            FileUtils.SafeDeleteDirectory(Dazzle.Config.TempDirectory);
            FileUtils.SafeDeleteDirectory(Dazzle.Config.SelfServiceAppDataFolder);
        }

        /// <summary>
        /// An empty or missing InstallDir value selects the full reset: account configurations are
        /// removed first, then the whole settings key. With a value present, only the Sites subkey
        /// and two values are removed, and account configurations are kept.
        /// </summary>
        public static void CleanUserConfig()
        {
            if (string.IsNullOrEmpty((string)RegUtils.GetValue(false, @"Software\Obrotro\Dazzle", "InstallDir", null)))
            {
                RemoveDefaultGacsConfiguration();
                RemoveNonDefaultAndHybridGacsConfigurations();
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle", false);
            }
            else
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle\Sites", false);
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FirstRunInstallDate");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FTAShortcut");
            }
        }

        /// <summary>
        /// Removes the default GACS configuration entry.
        /// </summary>
        private static void RemoveDefaultGacsConfiguration()
        {
            // Does nothing unless the common library flow is enabled and both the shared service
            // and a default handle are available. The registry utility's stored entry is deleted
            // before the removal call, whatever that call returns.
            try
            {
                if (!LibGacsClientService.Net.GacsClientService.IsCommonGacsLibraryFlowEnabled)
                {
                    return;
                }

                LibGacsClientService.Net.IGacsClientService gacsService =
                    LibGacsClientService.Net.GacsClientService.SharedService();

                if (gacsService == null)
                {
                    return;
                }

                MeldeTo.CLI.IGacsClientHandleCLI defaultHandle = gacsService.GetOrCreateDefaultHandle();
                if (defaultHandle == null)
                {
                    Tracer.CleanUp.Trace("RemoveDefaultGacsConfiguration: no default GACS handle to remove.");
                    return;
                }

                AccountConfig.GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();

                CtxUtils.CLI.ICtxErrorCLI gacsError = null;
                // Failure comes back only through the return value and the error ref parameter,
                // and is only traced.
                bool removed = gacsService.RemoveAndDeleteGacsConfiguration(defaultHandle, ref gacsError);

                Tracer.CleanUp.Trace(
                    $"RemoveDefaultGacsConfiguration: removed={removed}" +
                    (gacsError != null ? $", error: {gacsError.Description}" : string.Empty) + ".");
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "RemoveDefaultGacsConfiguration");
            }
        }

        private static void RemoveNonDefaultAndHybridGacsConfigurations()
        {
            try
            {
                if (!LibGacsClientService.Net.GacsClientService.IsCommonGacsLibraryFlowEnabled)
                {
                    return;
                }

                // Both removals run in order, and an exception from the first skips the second and
                // is traced. The count and the flag are only traced, never checked.
                int removedCount = AccountConfig.GACS.CommonFlow.GacsConfigLifecycle
                    .RemoveAllStoresGacsConfigurationForReset();
                bool hybridRemoved = AccountConfig.GACS.CommonFlow.GacsConfigLifecycle
                    .RemoveHybridGacsConfigurationForReset();

                Tracer.CleanUp.Trace(
                    $"RemoveNonDefaultAndHybridGacsConfigurations: removed {removedCount} non-default " +
                    $"native store GACS configuration(s); hybrid removal attempted={hybridRemoved}.");
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "RemoveNonDefaultAndHybridGacsConfigurations");
            }
        }

        /// <summary>
        /// The outcome is only traced, on the connection-leasing tracer. A false result is neither
        /// thrown nor returned.
        /// </summary>
        public static void DeleteCKeyPair()
        {
            Tracer.ConnectionLeasing.Trace("Deleting the Private/Public Key");

            if (CryptoLib.CryptoDeleteCKeyPair())
            {
                Tracer.ConnectionLeasing.Trace("Successfully Deleted Private/Public Key");
            }
            else
            {
                Tracer.ConnectionLeasing.Error("Failed to delete Private/Public Key");
            }
        }
	}
}
