using Microsoft.Win32;

namespace Obrotro.Settings.Library;

/// <summary>
/// A data store for storing data related to user preferences.
/// Access to this data will be provided via simple properties.
/// </summary>
internal class RegistryDataStore2
{
    #region Variables

    private const string _baseRegistryKeyPath = @"SOFTWARE\Obrotro\XenDesktop\DesktopViewer\";

    private readonly RegistryKey? _userSettingsKey;
    private readonly RegistryKey? _machineSettingsKey;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the hash associated with the unique ID (for use in naming event objects).
    /// </summary>
    public int UniqueIdHash { get; private set; }

    #endregion

    #region Construction

    /// <summary>
    /// Constructs a new <see cref="RegistryDataStore2"/>.
    /// </summary>
    /// <param name="uniqueId">The unique ID associated with the desktop.</param>
    /// <exception cref="ArgumentNullException">Thrown if no unique ID was passed.</exception>
    public RegistryDataStore2(string uniqueId)
    {
        if (string.IsNullOrWhiteSpace(uniqueId))
        {
            throw new ArgumentNullException(nameof(uniqueId));
        }

        // CreateSubKey creates the per-user key if it is missing and opens it writable. The
        // machine key is opened read-only and is null when absent, which is why every access uses
        // ?..
        _userSettingsKey = Registry.CurrentUser.CreateSubKey(_baseRegistryKeyPath + uniqueId);
        _machineSettingsKey = Registry.LocalMachine.OpenSubKey(_baseRegistryKeyPath + uniqueId);
        // A deterministic hash is used so that every process derives the same value for the same
        // unique ID.
        UniqueIdHash = GetStableHash(uniqueId);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a setting from the data store.
    /// </summary>
    /// <param name="name">The name of the setting.</param>
    /// <returns>The value of the setting.</returns>
    public object? GetSetting(string name)
    {
        var value = _userSettingsKey?.GetValue(name);
        // A user value shadows the machine value, and the machine key is read only when the user
        // value is missing.
        value ??= _machineSettingsKey?.GetValue(name);

        return value;
    }

    /// <summary>
    /// Sets a setting in the data store.
    /// </summary>
    /// <param name="name">The name of the setting.</param>
    /// <param name="value">The value of the setting.</param>
    /// <param name="valueKind">The value type of the setting.</param>
    public void SetSetting(string name, object value, RegistryValueKind valueKind)
    {
        // Windows stores a non-string value given with kind String as its text; Mono's registry
        // refuses it, so the text is handed over (enum values are written this way).
        _userSettingsKey?.SetValue(name, valueKind == RegistryValueKind.String ? value?.ToString() : value, valueKind);
    }

    /// <summary>
    /// Deletes a setting from the data store.
    /// </summary>
    /// <param name="name">The name of the setting.</param>
    public void DeleteSetting(string name)
    {
        // Passing false makes deleting an absent value a no-op. After a delete, GetSetting falls
        // back to the machine value.
        _userSettingsKey?.DeleteValue(name, false);
    }

    private static int GetStableHash(string value)
    {
        unchecked
        {
            var hash = 17;
            foreach (var c in value)
            {
                hash = hash * 31 + c;
            }

            return hash;
        }
    }

    #endregion
}
