/*
 * Extension helpers that take snapshots of sequences as ReadOnlyArray or plain arrays, remove
 * several items from a list, and run an action on each item of any sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OblaRo.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Always copies, even when the source already is a read-only array; AsReadOnlyArray below
        /// skips that copy.
        /// </summary>
        public static IReadOnlyArray<T> ToReadOnly<T>(this IEnumerable<T> source)
        {
            return new ReadOnlyArray<T>(source);
        }

        /// <summary>The source itself when it already is a read-only array, else a copy.</summary>
        public static IReadOnlyArray<T> AsReadOnlyArray<T>(this IEnumerable<T> source)
        {
            return source as IReadOnlyArray<T> ?? new ReadOnlyArray<T>(source);
        }

        /// <summary>
        /// The selector runs eagerly, once per item, before the method returns.
        /// </summary>
        public static TResult[] SelectToArray<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return source.Select(selector).ToArray();
        }

        public static IReadOnlyArray<TResult> SelectToReadOnly<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return new ReadOnlyArray<TResult>(source.Select(selector));
        }

        /// <summary>Removes every item from the list; throws for an item that is not there when <paramref name="throwIfMissing"/>.</summary>
        public static void RemoveEach<T>(this List<T> list, IEnumerable<T> items, bool throwIfMissing)
        {
            // List.Remove drops only the first equal item, so an item listed twice in items
            // removes two occurrences; items removed before a throw stay removed.
            foreach (var item in items)
            {
                if (!list.Remove(item) && throwIfMissing)
                {
                    throw new ArgumentException("The item is not in the list.", nameof(items));
                }
            }
        }

        /// <summary>
        /// For a List&lt;T&gt;, the instance method List&lt;T&gt;.ForEach wins over this extension;
        /// this one serves every other sequence.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
