/*
 * String extension methods: a hash computed only from a string's characters and fixed seeds, so
 * equal strings give the same value in every process, and thin wrappers over String search methods
 * that default to ordinal comparison rather than the culture-sensitive default of the
 * string-argument overloads.
 */
using System;
using System.Runtime.CompilerServices;

namespace Shared
{
    public static class ObrotroExtensions
    {
        public static int GetPersistentHashCode(this String str)
        {
            unsafe
            {
                fixed (char* src = str)
                {
                    // Both lanes start from the same seed; hash1 takes the even int-sized pairs of
                    // characters and hash2 the odd ones.
                    int hash1 = (5381 << 16) + 5381;
                    int hash2 = hash1;

                    // Reading through an int pointer takes two UTF-16 characters per int, so each
                    // loop pass consumes four characters.
                    int* pint = (int*)src;

                    int length = str.Length;
                    // Example: length 6 runs the loop once (6 to 2), then the tail step mixes
                    // characters 4 and 5 into hash1; length 4 runs once and skips the tail.
                    while (length > 2)
                    {
                        hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ pint[0];
                        hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ pint[1];
                        pint += 2;
                        length -= 4;
                    }

                    if (length > 0)
                    {
                        hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ pint[0];
                    }

                    // The lanes are merged with a fixed multiplier, so the result depends only on
                    // the characters read.
                    int finalHash = hash1 + (hash2 * 1566083941);
                    return finalHash;
                }
            }
        }

        public static int CustomIndexOf(this string str, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.IndexOf(value, comparisonType));
        }

        public static int CustomIndexOf(this String str, string value, int startIndex, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.IndexOf(value, startIndex, comparisonType));
        }

        /// <summary>
        /// The char is turned into a one-character string so the string IndexOf overload that takes
        /// comparisonType can be used.
        /// </summary>
        public static int CustomIndexOf(this String str, char value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.IndexOf(value.ToString(), comparisonType));
        }

        public static int CustomLastIndexOf(this String str, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.LastIndexOf(value, comparisonType));
        }

        public static int CustomLastIndexOf(this String str, string value, int startIndex, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.LastIndexOf(value, startIndex, comparisonType));
        }

        public static Boolean CustomStartsWith(this String str, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.StartsWith(value, comparisonType));
        }

        public static Boolean CustomEndsWith(this String str, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.EndsWith(value, comparisonType));
        }

        public static Boolean CustomContains(this String str, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.Contains(value, comparisonType));
        }

        public static Boolean CustomContains(this String str, char value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return (str.IndexOf(value.ToString(), comparisonType) >= 0);
        }
    }

}
