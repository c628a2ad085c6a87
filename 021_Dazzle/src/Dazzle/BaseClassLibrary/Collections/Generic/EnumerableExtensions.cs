using System.Collections.Generic;

namespace Dazzle.BaseClassLibrary.Collections.Generic
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins the items with the separator, for example { "a", "b" } and "; " give "a; b".
        /// </summary>
        public static string StringJoin<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}
