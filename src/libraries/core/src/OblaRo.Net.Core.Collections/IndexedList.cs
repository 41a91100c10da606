using System.Collections.Generic;

namespace OblaRo.Collections
{
    public class IndexedList<T> : List<T>
    {
        /// <summary>Replaces the whole content with <paramref name="items"/>.</summary>
        public void SetItems(IEnumerable<T> items)
        {
            Clear();
            AddRange(items);
        }
    }
}
