using Microsoft.Win32;

namespace Obrotro.Settings.Library;

internal static class RegistryHelper
{
    public static bool? ReadBool(RegistryKey? key, string name)
    {
        // An empty name would read the key's default value, so it is treated as not set.
        if (key is null || name is "")
        {
            return null;
        }

        var value = key.GetValue(name);
        if (value is null)
        {
            return null;
        }

        Log.Important($"Found setting '{name}' under registry key '{key.Name}'");

        // The setting might be natively stored as a bool, but it could also be stored as a string. As such, we need to cover both cases.
        if (value.GetType() == typeof(string) && bool.TryParse(value as string, out var stringBool))
        {
            return stringBool;
        }
        else if (typeof(int).IsAssignableFrom(value.GetType()))
        {
            var intValue = (int)value;
            if (intValue is 0 or 1)
            {
                return intValue == 1;
            }
        }

        Log.Warn($"Failed to parse setting '{name}' under registry key '{key.Name}' [value: {value}]");
        return null;
    }

}
