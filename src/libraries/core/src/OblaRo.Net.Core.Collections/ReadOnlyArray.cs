/*
 * IReadOnlyArray adds IndexOf to IReadOnlyList. ReadOnlyArray implements it over a private array
 * copied once in the constructor, so later changes to the source sequence never show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OblaRo.Collections
{
    public interface IReadOnlyArray<T> : IReadOnlyList<T>
    {
        int IndexOf(T item);
    }

    /// <summary>An immutable copy of a sequence.</summary>
    public sealed class ReadOnlyArray<T> : IReadOnlyArray<T>
    {
        private readonly T[] _items;

        public ReadOnlyArray(IEnumerable<T> items)
        {
            // The source is enumerated exactly once, here.
            _items = items.ToArray();
        }

        /// <summary>
        /// One shared empty instance, created once.
        /// </summary>
        public static ReadOnlyArray<T> Empty { get; } = new(Array.Empty<T>());

        public int Count => _items.Length;

        public T this[int index] => _items[index];

        public int IndexOf(T item)
        {
            // Uses default equality and returns -1 when the item is absent.
            return Array.IndexOf(_items, item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
