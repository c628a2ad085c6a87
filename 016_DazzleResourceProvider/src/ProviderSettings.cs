/*
 * Reads settings for shortcut placement, app subscription handling, store display and connection
 * leasing from several registry keys, caches them in fields and serves them through properties.
 * Each getter that depends on the registry calls Load, which returns at once after the first run
 * until ReInit clears the loaded flag and sets a new per-provider key. Load passes each field's
 * current value as the fallback to the ConfigUtils helpers, so the field initializers act as
 * defaults. Some setters update the cached field and also write a string value under the
 * per-provider key in HKEY_CURRENT_USER. The static path helpers clean a configured Start Menu
 * folder before it is cached.
 */
using System;
using System.Collections.Generic;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Use this class to load frequently used settings. Data is cached. 
    /// Every provider (ResidentAppProv, EuemLink, ShortcutProvider) should have a static instance of this.
    /// </summary>
    public class ProviderSettings : IProviderSettings
    {
        /// <summary>
        /// Path of the per-provider key under HKEY_CURRENT_USER. When it is null, Load skips that
        /// key and SetReg writes nothing, so setters only change the cached value.
        /// </summary>
        private string _regkey;
        /// <summary>
        /// Set in Load's finally block, so it becomes true even when Load throws partway. Later
        /// getters then return the fields that were read plus the remaining defaults.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Replaces the helper used by the reads that go through _configUtilsStub. The other reads
        /// call the static ConfigUtils directly and are not affected. It only takes effect for a
        /// Load that runs after this call, that is, before the first getter or after ReInit.
        /// </summary>
        public void SetConfigUtilsStub (IConfigUtilsStub configUtilsStub)
        {
            _configUtilsStub = configUtilsStub;
        }

        /// <summary>
        /// True once Load has run since construction or the last ReInit, including a Load that
        /// ended with an exception.
        /// </summary>
        public bool IsLoaded
        {
            get { return _loaded; }
        }
        private static IProviderSettings _default;

        /// <summary>
        /// Created on first access with a null key, so values set through this instance stay in
        /// memory and are never written to the registry.
        /// </summary>
        public static IProviderSettings Default
        {
            get 
            {
                if (_default == null)
                {
                    _default = new ProviderSettings((string)null);
                }
                return _default; 
            }
        }

        /// <summary>
        /// Stores the key path only; no registry access happens until a getter triggers Load.
        /// </summary>
        public ProviderSettings (string regkey)
        {
            _regkey = regkey;
        }
        /// <summary>
        /// Forces the next getter to reload. Fields are not reset, so the values read by the
        /// previous Load become the fallbacks for the next one. A setting removed from the registry
        /// therefore keeps its earlier value instead of returning to its initializer.
        /// </summary>
        public void ReInit (string regkey)
        {
            _regkey = regkey;
            _loaded = false;
        }

        private bool _UseCategoryAsDesktopPath;
        private bool _UseDifferentPathsforStartmenuAndDesktop;
        private bool _UseLegacyIconForFTA;
        private bool _HideStore;

        /// <summary>
        /// These initializers are the values used when no source supplies a setting, because Load
        /// passes each field as the default of its own read.
        /// </summary>
        private bool _AutoRemoveUnsubscribedApps = true;
        private bool _AutoInstallSubscribedApps = true;
        private bool _UnsubscribeOnUninstall = true;
        private bool _UseCategoryAsStartMenuPath = true;
        private string _StartMenuRootUnderPrograms = "";
        private string _DesktopRoot = "";
        /// <summary>
        /// Nullable so that "not configured" can be told apart from an explicit false.
        /// </summary>
        private bool? _PutShortcutsOnDesktop;
        private string _DesktopNameFormatString;
        private string _StartMenuNameFormatString;
        private bool _PutShortcutsInStartMenu = true;
        private bool _SilentlyUninstallRemovedResources = true;
        private bool _DontWarnOfRemovedResources = true;
        private bool _DontCreateAddRemoveEntry = false;
        private bool _AutoReinstallModifiedApps = true;
        private bool _TreatAsMandatory;
        private bool _UseLegacyStore = false;
        private bool _IsMandatory = true;
        private bool _EnableStartMenuFolder = true;
        /// <summary>
        /// Stays null until a value is found. While it is null, the ConnectionLeasingEnabled getter
        /// retries a direct registry read on every call.
        /// </summary>
        private bool? _connectionLeasingEnabled;
        private StoreConfigurationStatus _storeConfigStatus;


        /// <summary>
        /// LaunchTimeout does not call Load, and Load resets this to the same ten minutes, so no
        /// registry setting changes it.
        /// </summary>
        private TimeSpan _LaunchTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Registry value names read by Load and written by SetReg. Some differ from their property
        /// names; for example, TreatAsMandatory is stored as allAppsAreMandatory.
        /// </summary>
        private const string pUseCategoryAsStartMenuPath = "useCategoryAsStartMenuPath";
        private const string pUseCategoryAsDesktopPath = "useCategoryAsDesktopPath";
        private const string pUseDifferentPathsforStartmenuAndDesktop = "useDifferentPathsforStartMenuAndDesktop";
        private const string pLegacyFtaIcons = "LegacyFtaIcons";
        private const string pHideStore = "HideStore";
        private const string pStartMenuDir = "startMenuDir";
        private const string pDesktopDir = "desktopDir";
        private const string pPutShortcutsInStartMenu = "putShortcutsInStartMenu";
        private const string pPutShortcutsOnDesktop = "putShortcutsOnDesktop";
        private const string pDesktopNameFormatString = "DesktopNameFormatString";
        private const string pStartMenuNameFormatString = "StartMenuNameFormatString";
        private const string pSilentlyUninstallRemovedResources = "SilentlyUninstallRemovedResources";
        private const string pDontWarnOfRemovedResources = "DontWarnOfRemovedResources";
        private const string pDontCreateAddRemoveEntry = "DontCreateAddRemoveEntry";
        private const string pAutoReinstallModifiedApps = "AutoReinstallModifiedApps";
        private const string pTreatAsMandatory = "allAppsAreMandatory";
        private const string pAutoRemoveUnsubscribedApps = "AutoRemoveUnsubscribedApps";
        private const string pAutoInstallSubscribedApps = "AutoInstallSubscribedApps";
        private const string pUnsubscribeOnUninstall = "UnsubscribeOnUninstall";
        private const string pUseLegacyStore = "UseLegacyStore";
        private const string pEnableStartMenuFolder = "EnableStartMenuFolder";
        private const string pAdvancedWorkspaceResiliency = "AdvancedWorkspaceResiliencyEnabled";
        private const string pStoreConfigStatus = "storeConfigurationStatus";

        private IConfigUtilsStub _configUtilsStub = new ConfigUtilsStub();

        /// <summary>
        /// Opens the policy, machine, user, per-provider and store-config keys read-only, reads
        /// every cached setting from them, and disposes each created key in finally.
        /// </summary>
        private void Load ()
        {
            if (_loaded)
                return;

            // Declared outside the try block so finally can dispose whichever keys were created
            // before a failure.
            CachedRegistryKey policy5Key = null;
            CachedRegistryKey HKLMKey = null;
            CachedRegistryKey HKCUKey = null;
            CachedRegistryKey mainKey = null;
            CachedRegistryKey storeConfigKey = null;

            try
            {
                policy5Key = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(@"Software\Policies\Obrotro\Dazzle", false));
                HKLMKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle", false));
                HKCUKey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", false));
                // The per-provider and store-config keys are optional. When their path is null,
                // the array below holds a null entry in their place.
                mainKey = _regkey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(_regkey, false));
                storeConfigKey = Config.PrimaryStoreConfigRegistryKey == null ? 
                                 null : 
                                 new CachedRegistryKey(Registry.CurrentUser.OpenSubKey (Config.PrimaryStoreConfigRegistryKey, false));

                // Every ConfigUtils call receives this array in this order, so reordering it can
                // change which source a setting comes from when several keys define it.
                var keys = new[] { mainKey, storeConfigKey, HKCUKey, policy5Key, HKLMKey };
                // Passed as the shared-configuration name to each WithSharedConfig read.
                string m = "Dazzle";
                bool regfound = false;
                bool sharedFound = false;

                if (!Config.SelfServiceMode)
                {
                    // MCS-created WinApps VDA must not show up in Programs and Features control panel (Add/Remove Programs)
                    _DontCreateAddRemoveEntry = true;
                }

                _AutoInstallSubscribedApps = ConfigUtils.GetBoolValue(keys, pAutoInstallSubscribedApps, _AutoInstallSubscribedApps);
                _AutoRemoveUnsubscribedApps = ConfigUtils.GetBoolValue(keys, pAutoRemoveUnsubscribedApps, _AutoRemoveUnsubscribedApps);
                _UnsubscribeOnUninstall = ConfigUtils.GetBoolValue(keys, pUnsubscribeOnUninstall, _UnsubscribeOnUninstall);

                // These reads go through the injectable helper, while neighbouring reads such as
                // LegacyFtaIcons use the static ConfigUtils.
                _UseCategoryAsStartMenuPath = _configUtilsStub.GetBoolValueWithSharedConfig(keys, m, pUseCategoryAsStartMenuPath, _UseCategoryAsStartMenuPath);
                _UseCategoryAsDesktopPath = _configUtilsStub.GetBoolValueWithSharedConfig(keys, m, pUseCategoryAsDesktopPath, _UseCategoryAsDesktopPath);
                _UseDifferentPathsforStartmenuAndDesktop = _configUtilsStub.GetBoolValueWithSharedConfig(keys, m, pUseDifferentPathsforStartmenuAndDesktop,  _UseDifferentPathsforStartmenuAndDesktop);
                _UseLegacyIconForFTA = ConfigUtils.GetBoolValue(keys, pLegacyFtaIcons, _UseLegacyIconForFTA);
                _HideStore = ConfigUtils.GetBoolValue(keys, pHideStore, _HideStore);

                // The raw folder string is cached here and only cleaned further down, after all
                // reads are done.
                _StartMenuRootUnderPrograms = _configUtilsStub.GetStringValueWithSharedConfig(keys,
                                                  m, pStartMenuDir, _StartMenuRootUnderPrograms, ref sharedFound, ref regfound, true, true);
                _DesktopRoot = _configUtilsStub.GetStringValueWithSharedConfig(keys,
                                                  m, pDesktopDir, _DesktopRoot, ref sharedFound, ref regfound, true, false);

                _PutShortcutsInStartMenu = _configUtilsStub.GetBoolValueWithSharedConfig(keys, m, pPutShortcutsInStartMenu, _PutShortcutsInStartMenu);
                // The nullable field is passed as the default, so on the first load the fallback
                // is null rather than false.
                _PutShortcutsOnDesktop = _configUtilsStub.GetOptionalBoolValueWithSharedConfig(keys, m, pPutShortcutsOnDesktop, _PutShortcutsOnDesktop);
                _StartMenuNameFormatString = ConfigUtils.GetStringValue(keys, pStartMenuNameFormatString, _StartMenuNameFormatString, ref regfound, true, true);
                _DesktopNameFormatString = ConfigUtils.GetStringValue(keys, pDesktopNameFormatString, _DesktopNameFormatString, ref regfound, true, true);
                _SilentlyUninstallRemovedResources = ConfigUtils.GetBoolValueWithSharedConfig(keys, m, pSilentlyUninstallRemovedResources, _SilentlyUninstallRemovedResources);

                // read DontWarnOfRemovedResources and if it exists use it overwriting the existing one.
                _DontWarnOfRemovedResources = ConfigUtils.GetBoolValue(keys, pDontWarnOfRemovedResources, _DontWarnOfRemovedResources);
                // When not in self-service mode the default passed here is the true set above, but
                // a configured value can still override it.
                _DontCreateAddRemoveEntry = ConfigUtils.GetBoolValueWithSharedConfig(keys, m, pDontCreateAddRemoveEntry, _DontCreateAddRemoveEntry);
                _AutoReinstallModifiedApps = ConfigUtils.GetBoolValue(keys, pAutoReinstallModifiedApps, _AutoReinstallModifiedApps);
                _TreatAsMandatory = _configUtilsStub.GetBoolValueWithSharedConfig(keys, m, pTreatAsMandatory, _TreatAsMandatory);
                _UseLegacyStore = ConfigUtils.GetBoolValue(keys, pUseLegacyStore, _UseLegacyStore);
                _EnableStartMenuFolder = ConfigUtils.GetBoolValue(keys, pEnableStartMenuFolder, _EnableStartMenuFolder);

                // Only the Start Menu folder is cleaned; DesktopRoot is cached as read. Null and
                // whitespace-only values skip cleaning, which keeps a null from reaching
                // RemoveSpecialCharacters.
                if (!string.IsNullOrWhiteSpace(_StartMenuRootUnderPrograms))
                {
                    _StartMenuRootUnderPrograms = EnsureDirectoryIsNotUnderStartup(_StartMenuRootUnderPrograms);
                }

                _LaunchTimeout = TimeSpan.FromMinutes(10);
                // Uses null as the fallback, so a value from an earlier load is discarded. If no
                // key has the setting, the field stays null and the getter's direct read takes
                // over.
                _connectionLeasingEnabled = ConfigUtils.GetOptionalBoolValue(keys, pAdvancedWorkspaceResiliency, null);
                // If the stored string names no member, TryParse leaves configStatus at the enum's
                // default value. This overload is case-sensitive, so "ConfigDone" would not match
                // "configDone".
                Enum.TryParse(ConfigUtils.GetStringValue(keys, pStoreConfigStatus, "configDone", ref regfound, true, true), out StoreConfigurationStatus configStatus);
                // Assigning through the property rather than the field writes the parsed status
                // back as a string on every load whenever the per-provider key exists.
                this.StoreConfigurationStatus = configStatus;
            }
            finally
            {
                if (policy5Key != null)
                {
                    policy5Key.Dispose();
                }
                if (HKLMKey != null)
                {
                    HKLMKey.Dispose();
                }
                if (HKCUKey != null)
                {
                    HKCUKey.Dispose();
                }
                if (mainKey != null)
                {
                    mainKey.Dispose();
                }
                if (storeConfigKey != null)
                {
                    storeConfigKey.Dispose();
                }

                // Placed in finally rather than at the end of try, so a failing read does not make
                // every later getter retry the whole load.
                _loaded = true;
            }
        }
        /// <summary>
        /// Example: " \Startup\Apps" is cleaned to "Startup\Apps". That begins with "startup"
        /// followed by a backslash, so the result is "_Startup\Apps". "StartupTools" is returned
        /// unchanged because its eighth character is not a backslash.
        /// </summary>
        public static string EnsureDirectoryIsNotUnderStartup(string folder)
        {
            folder = RemoveSpecialCharacters(folder);

            if (folder.StartsWith("startup", StringComparison.InvariantCultureIgnoreCase))
            {
                // première partie de la condition "startup" sans le "\"
                if (folder.Length == 7 || folder[7] == '\\')
                {
                    Tracer.Misc.Trace("Warning moving path out of startup group");
                    folder = "_" + folder;
                }
            }
            return folder;
        }
        /// <summary>
        /// Removes invalid path characters one at a time, rescanning after each removal, then
        /// deletes "..\" sequences and trims spaces, tabs and backslashes from both ends. Example:
        /// " \Apps\..\Tools\ " becomes " \Apps\Tools\ " after the replace and "Apps\Tools" after
        /// trimming. The input must not be null.
        /// </summary>
        public static string RemoveSpecialCharacters(string folder)
        {
            char[] specialchars = System.IO.Path.GetInvalidPathChars();
            int pos = folder.IndexOfAny(specialchars);
            while (pos != -1)
            {
                Tracer.Misc.Trace("Warning removing special character from directory path: {0}", folder[pos]);
                folder = folder.Remove(pos, 1);
                pos = folder.IndexOfAny(specialchars);
            }
            if (folder.IndexOf (@"..\", StringComparison.Ordinal) != -1)
            {
                Tracer.Misc.Trace("Warning removing ..\\ from directory path (security lockdown)");
                folder = folder.Replace(@"..\", "");
            }
            // Trimming runs last so that separators exposed by the earlier removals are also
            // stripped.
            folder = folder.Trim(new char[] { ' ', '\\', '\t' });
            return folder;
        }

        /// <summary>
        /// Opens the per-provider key writable only for the duration of one write. If _regkey is
        /// null or the key does not exist, nothing is written and no error is raised. Booleans are
        /// stored as "True" or "False".
        /// </summary>
        private void SetReg (string name, object value)
        {
            if (_regkey != null)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey (_regkey, true))
                {
                    if (key != null)
                    {
                        // always set REG_SZ for .NET interop; registry is inconsistent
                        key.SetValue(name, value.ToString(), RegistryValueKind.String);
                    }
                }
            }
        }

        /// <summary>
        /// Getters load first; setters do not. A value set before the first get only serves as that
        /// load's fallback, so it can be replaced when a key in the lookup list defines the
        /// setting.
        /// </summary>
        public bool AutoRemoveUnsubscribedApps
        {
            get
            {
                Load();
                return _AutoRemoveUnsubscribedApps;
            }
            set
            {
                _AutoRemoveUnsubscribedApps = value;
                SetReg(pAutoRemoveUnsubscribedApps, value);
            }
        }
        public bool AutoInstallSubscribedApps
        {
            get
            {
                Load();
                return _AutoInstallSubscribedApps;
            }
            set
            {
                _AutoInstallSubscribedApps = value;
                SetReg(pAutoInstallSubscribedApps, value);
            }
        }
        public bool UnsubscribeOnUninstall
        {
            get
            {
                Load();
                return _UnsubscribeOnUninstall;
            }
            set
            {
                _UnsubscribeOnUninstall = value;
                SetReg(pUnsubscribeOnUninstall, value);
            }
        }
        public bool UseCategoryAsStartMenuPath
        {
            get
            {
                Load();
                return _UseCategoryAsStartMenuPath;
            }
        }
        public bool UseCategoryAsDesktopPath
        {
            get
            {
                Load();
                return _UseCategoryAsDesktopPath;
            }
        }
        public bool UseDifferentPathsforStartmenuAndDesktop
        {
            get
            {
                Load();
                return _UseDifferentPathsforStartmenuAndDesktop;
            }
        }
        public bool UseLegacyIconForFTA
        {
            get
            {
                Load();
                return _UseLegacyIconForFTA;
            }
        }
        public string StartMenuRootUnderPrograms
        {
            get
            {
                Load();
                return _StartMenuRootUnderPrograms;
            }
        }
        public string DesktopRoot
        {
            get
            {
                Load();
                return _DesktopRoot;
            }
        }
        public string DesktopNameFormatString
        {
            get
            {
                Load();
                return _DesktopNameFormatString;
            }
        }
        public string StartMenuNameFormatString
        {
            get 
            { 
                Load(); 
                return _StartMenuNameFormatString; 
            }
        }
        public bool HideStore
        {
            get
            {
                Load();
                return _HideStore;
            }
            set
            {
                _HideStore = value;
                SetReg(pHideStore, value);
            }
        }
        public bool PutShortcutsInStartMenu
        {
            get
            {
                Load();
                return _PutShortcutsInStartMenu;
            }
        }
        public bool? PutShortcutsOnDesktop
        {
            get
            {
                Load();
                return _PutShortcutsOnDesktop;
            }
        }

        public bool SilentlyUninstallRemovedResources
        {
            get
            {
                Load();
                return _SilentlyUninstallRemovedResources;
            }
        }

        public bool DontWarnOfRemovedResources
        {
            get
            {
                Load();
                return _DontWarnOfRemovedResources;
            }
        }
        public bool DontCreateAddRemoveEntry
        {
            get
            {
                Load();
                return _DontCreateAddRemoveEntry;
            }
        }
        public bool AutoReinstallModifiedApps
        {
            get
            {
                Load();
                return _AutoReinstallModifiedApps;
            }
        }
        public bool TreatAsMandatory
        {
            get
            {
                Load();
                return _TreatAsMandatory;
            }
        }
        public bool UseLegacyStore
        {
            get
            {
                Load();
                return _UseLegacyStore;
            }
        }

        /// <summary>
        /// Held only in memory: Load never reads it and the setter writes nothing, and it is
        /// independent of TreatAsMandatory.
        /// </summary>
        public bool IsMandatory
        {
            get
            {
                return _IsMandatory;
            }
            set
            {
                _IsMandatory = value;
            }
        }

        /// <summary>
        /// Whether the Start Menu folder is enabled for resource provisioning. Default is true
        /// </summary>
        public bool EnableStartMenuFolder
        {
            get
            {
                Load();
                return _EnableStartMenuFolder;
            }
        }
        /// <summary>
        /// Returns the fixed ten-minute value without triggering Load.
        /// </summary>
        public TimeSpan LaunchTimeout
        {
            get
            {
                return _LaunchTimeout;
            }
        }

        /// <summary>
        ///   Setting name: AdvancedWorkspaceResiliencyEnabled
        ///   Config location: Policies\Dazzle, Store Management Tool UI
        ///   Type: bool
        ///   Description: Flag to determine whether AdvancedWorkspaceResiliency is enabled on policy and store config level
        /// </summary>
        public bool ConnectionLeasingEnabled
        {
            get
            {
                Load();

                // First try to get updated store config from legacy config key under Dazzle if the current one is null.
                if (!_connectionLeasingEnabled.HasValue && !string.IsNullOrWhiteSpace(Config.PrimaryStoreConfigRegistryKey))
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Config.PrimaryStoreConfigRegistryKey, true))
                    {
                        object flagValue = (key?.GetValue(pAdvancedWorkspaceResiliency, null));
                        if (flagValue != null)
                        {
                            bool.TryParse((string)flagValue, out var value);
                            _connectionLeasingEnabled = value;
                        }
                    }
                }

                // Both conditions must hold. For example, a stored "True" with
                // Config.ConnectionLeasingEnabled false gives false, and a flag still null counts
                // as false.
                return ((_connectionLeasingEnabled.GetValueOrDefault() == true) && Config.ConnectionLeasingEnabled);
            }
        }

        /// <summary>
        /// Its value is either configDone or configUpdated.
        /// </summary>
        public StoreConfigurationStatus StoreConfigurationStatus
        {
            get
            {
                Load();
                return this._storeConfigStatus;
            }
            // Writes the status without calling Load. If this runs before the first get, that
            // later get still runs Load, which re-reads the status from the keys and writes the
            // result back.
            set
            {
                this._storeConfigStatus = value;
                SetReg(pStoreConfigStatus, value.ToString());
            }
        }
    } // class ProviderSettings
}
