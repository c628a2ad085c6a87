using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Updates a shared observable list in place from a new list, so that bound views see only the
    /// entries that really changed.
    /// </summary>
    public static class ListUtils
    {
        /// <summary>
        /// Brings the entries of target that owned accepts in line with source: an owned entry
        /// with no match in source is removed; an entry of source that matches one in target
        /// replaces it with merge(old, new); any other entry of source is added, at its sorted
        /// place when a comparer is given, otherwise at the end. Entries owned rejects are kept
        /// as they are.
        /// </summary>
        public static void UpdateList<T>(ObservableCollection<T> target, IList<T> source, Func<T, T, bool> match, Func<object, bool> owned, Func<T, T, T> merge, IComparer<T> comparer = null)
        {
            for (int i = 0; i < target.Count; i++)
            {
                T old = target[i];
                if (owned(old) && !source.Any(n => match(old, n)))
                {
                    target.RemoveAt(i);
                    i--;
                }
            }

            foreach (T item in source)
            {
                int index = -1;
                for (int i = 0; i < target.Count; i++)
                {
                    if (owned(target[i]) && match(target[i], item))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    T merged = merge(target[index], item);
                    if (!ReferenceEquals(merged, target[index]))
                    {
                        target[index] = merged;
                    }
                }
                else if (comparer != null)
                {
                    int at = 0;
                    while (at < target.Count && comparer.Compare(target[at], item) <= 0)
                    {
                        at++;
                    }

                    target.Insert(at, item);
                }
                else
                {
                    target.Add(item);
                }
            }
        }

        public static bool MatchString(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        /// <summary>
        /// Every entry of the target list belongs to the update.
        /// </summary>
        public static Func<object, bool> MisMatchAll<T>()
        {
            return o => true;
        }

        /// <summary>
        /// Keeps the entry already in the list.
        /// </summary>
        public static Func<T, T, T> MergeOrig<T>()
        {
            return (oldItem, newItem) => oldItem;
        }
    }
}
