/*
 * Extension methods that sort a list or array in place by one to three keys. Each builds a sorted
 * copy with LINQ and writes it back into the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ylands
{
    /// <summary>
    /// Sorting a list in place by keys taken from its items; items with equal keys keep their
    /// order.
    /// </summary>
    public static class CollectionExts
    {
        /// <summary>
        /// Clearing and refilling keeps the caller's list instance, so other references to it see
        /// the sorted order.
        /// </summary>
        public static void SortBy<T, TKey>(this List<T> list, Func<T, TKey> key)
        {
            var sorted = list.OrderBy(key).ToList();
            list.Clear();
            list.AddRange(sorted);
        }

        /// <summary>
        /// An array cannot be cleared, so the sorted copy is written back over it; the lengths are
        /// always equal.
        /// </summary>
        public static void SortBy<T, TKey>(this T[] array, Func<T, TKey> key)
        {
            var sorted = array.OrderBy(key).ToArray();
            Array.Copy(sorted, array, sorted.Length);
        }

        public static void SortBy<T, TKey1, TKey2>(this List<T> list, Func<T, TKey1> key1, Func<T, TKey2> key2)
        {
            // key2 only orders items whose key1 values are equal. For example, (1,b),(0,z),(1,a)
            // sorts to (0,z),(1,a),(1,b).
            var sorted = list.OrderBy(key1).ThenBy(key2).ToList();
            list.Clear();
            list.AddRange(sorted);
        }

        public static void SortBy<T, TKey1, TKey2, TKey3>(this List<T> list, Func<T, TKey1> key1, Func<T, TKey2> key2, Func<T, TKey3> key3)
        {
            var sorted = list.OrderBy(key1).ThenBy(key2).ThenBy(key3).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
