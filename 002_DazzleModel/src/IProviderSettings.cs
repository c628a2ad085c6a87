/*
 * Exposes one store's settings: where shortcuts go and how they are named, install, reinstall and
 * removal behavior, leasing, launch timeout and load state. Only IsMandatory, HideStore and
 * StoreConfigurationStatus are writable, and ReInit takes a registry key as a string.
 */
using System;

namespace Dazzle.Model
{
	/// <summary>
	/// all writable setting properties must be serialized in IProvider.DbDump.
	/// </summary>
	public interface IProviderSettings
	{
		bool UseCategoryAsStartMenuPath { get; }
		bool UseCategoryAsDesktopPath { get; }
		bool UseDifferentPathsforStartmenuAndDesktop { get; }
		bool UseLegacyIconForFTA { get; }

		string StartMenuRootUnderPrograms { get; }
		string DesktopRoot { get; }

		bool PutShortcutsInStartMenu { get; }
		/// <summary>
		/// Nullable, unlike PutShortcutsInStartMenu, so readers must handle null as well as true
		/// and false.
		/// </summary>
		bool? PutShortcutsOnDesktop { get; }

		string DesktopNameFormatString { get; }
		string StartMenuNameFormatString { get; }

		bool SilentlyUninstallRemovedResources { get; }
		bool AutoInstallSubscribedApps { get; }

		bool DontWarnOfRemovedResources { get; }
		bool DontCreateAddRemoveEntry { get; }
		bool AutoReinstallModifiedApps { get; }
		bool AutoRemoveUnsubscribedApps { get; }
		bool TreatAsMandatory { get; }
		bool UnsubscribeOnUninstall { get; }

		bool UseLegacyStore { get; }

		bool IsMandatory { get; set; }
		bool EnableStartMenuFolder { get; }
		TimeSpan LaunchTimeout { get; }

		bool ConnectionLeasingEnabled { get; }

		bool IsLoaded { get; }
		bool HideStore { get; set; }

		StoreConfigurationStatus StoreConfigurationStatus { get; set; }
		void ReInit(string regkey);
	}
}
