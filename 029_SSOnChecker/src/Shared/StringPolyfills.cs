using System;

namespace Shared
{
    /// <summary>
    /// The string overloads with a comparison type that .NET Framework 4.8 lacks, for ObrotroExtensions.
    /// </summary>
    internal static class StringPolyfills
    {
        internal static int IndexOf(this string str, char value, StringComparison comparisonType)
        {
            return str.IndexOf(value.ToString(), comparisonType);
        }

        internal static bool Contains(this string str, string value, StringComparison comparisonType)
        {
            return str.IndexOf(value, comparisonType) >= 0;
        }

        internal static bool Contains(this string str, char value, StringComparison comparisonType)
        {
            return str.IndexOf(value.ToString(), comparisonType) >= 0;
        }
    }
}
