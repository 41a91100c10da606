using System.Collections.Generic;

namespace OblaRo.Spatial
{
    /// <summary>A set of invalidated rectangles.</summary>
    public class ExtentCollection
    {
        private readonly List<Extent> _extents = new();

        public int Count => _extents.Count;

        /// <summary>The union of the rectangles; empty when there is none.</summary>
        public Extent Bounds => Extent.GetBounds(_extents);

        public void Add(Extent extent)
        {
            _extents.Add(extent);
        }

        public IEnumerable<Extent> GetExtents()
        {
            return _extents;
        }
    }
}
