/*
 * Decides whether a custom value overrides (any non-whitespace text) and whether the icon is
 * hidden (trimmed value equals false, any case).
 */
using System;

namespace Obrotro.EngineUI.App;

internal static class SustainabilityPrompt
{
    public static bool ShouldOverride(string customValue) =>
        !string.IsNullOrWhiteSpace(customValue);

    public static bool IsIconHidden(string icaIconValue)
    {
        // Null or blank input never matches, so the icon counts as not hidden.
        string current = icaIconValue?.Trim() ?? string.Empty;
        return string.Equals(current, "false", StringComparison.OrdinalIgnoreCase);
    }
}
