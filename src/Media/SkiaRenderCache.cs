/*
 * Caches rendered Skia images keyed by normalized bounds, media resolution and rotation, together
 * with a list of dirty areas awaiting redraw. Every change to either list runs inside Lock. The
 * cache owns its images: Clear disposes them, and CopyTo fills the other cache with pixel copies
 * so neither cache disposes the other's images.
 */
using OblaRo.Extensions;
using OblaRo.Spatial;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace OblaRo.Media
{
    public class SkiaRenderCache : ObservableObject
    {
        public SkiaRenderCache()
        {
        }

        /// <summary>
        /// Locks this cache before the other, then replaces the other's entries with clones; the
        /// other's dirty areas are cleared by Clear, and none are copied across.
        /// </summary>
        public void CopyTo(SkiaRenderCache other)
        {
            using (Lock())
            using (other.Lock())
            {
                other.Clear();

                foreach (var entry in _cache)
                    other._cache.Add(entry.Clone());
            }
        }

        public void AddImage(SKImage image, Extent normalizedBounds, SizeI mediaResolution, float rotation)
        {
            using (Lock())
                _cache.Add(new SkiaRenderCacheEntry(image, normalizedBounds, mediaResolution, rotation));
        }
        public void AddDirtyRect(Extent dirty)
        {
            using (Lock())
                _dirtyRects.Add(dirty);
        }

        /// <summary>
        /// Looks only for an entry of the same size, since larger entries are not accepted here;
        /// the first match wins, and its image stays owned by the cache.
        /// </summary>
        public bool TryGetImage(Extent normalizedBounds, SizeI mediaResolution, float rotation, out SKImage image)
        {
            using (Lock())
            {
                var entry = _cache.FirstOrDefault(c => c.Matches(normalizedBounds, mediaResolution, rotation, false));
                image = entry?.Image;

                return entry != null;
            }
        }
        /// <summary>
        /// Reports the union of all recorded dirty areas, returning false when none are recorded or
        /// the union is empty. Recorded areas are kept until ClearDirtyRect or Clear runs.
        /// </summary>
        public bool TryGetDirtyRect(out Extent dirty)
        {
            if (_dirtyRects.Count == 0)
            {
                dirty = default;
                return false;
            }

            using (Lock())
            {
                dirty = Extent.GetBounds(_dirtyRects);

                return !dirty.IsEmpty;
            }
        }

        public void Clear()
        {
            using (Lock())
            {
                foreach (var entry in _cache)
                    entry.Image.Dispose();

                _cache.Clear();
                _dirtyRects.Clear();
            }
        }
        public void ClearDirtyRect()
        {
            using (Lock())
            {
                _dirtyRects.Clear();
            }
        }

        public bool IsEmpty
        {
            get
            {
                using (Lock())
                    return _cache.Count == 0;
            }
        }

        private readonly List<SkiaRenderCacheEntry> _cache = new List<SkiaRenderCacheEntry>();
        private readonly List<Extent> _dirtyRects = new List<Extent>();

        private class SkiaRenderCacheEntry
        {
            public SkiaRenderCacheEntry(SKImage image, Extent normalizedBounds, SizeI mediaResolution, float rotation)
            {
                Image = image;
                MediaResolution = mediaResolution;
                NormalizedBounds = normalizedBounds;
                Rotation = rotation;
            }

            /// <summary>
            /// Allocates a new raster image with the same info and reads this entry's pixels into
            /// it, giving the copy its own pixel memory.
            /// </summary>
            public SkiaRenderCacheEntry Clone()
            {
                var image = SKImage.Create(Image.Info);
                using (var pixels = image.PeekPixels())
                    Image.ReadPixels(pixels);

                return new SkiaRenderCacheEntry(image, NormalizedBounds, MediaResolution, Rotation);
            }

            /// <summary>
            /// Rotation (within 0.1) and bounds must always match. Size matches within 1 pixel,
            /// e.g. 1919x1080 against 1920x1080. Otherwise, and only with matchLargerEntries, an
            /// entry at least as large with an aspect within 0.1 still matches, such as 1920x1080
            /// for a 960x540 request.
            /// </summary>
            public bool Matches(Extent normalizedBounds, SizeI mediaResolution, float rotation, bool matchLargerEntries = false)
            {
                var sameSize = MediaResolution.IsEquivalent(mediaResolution, Tolerance.Offset(1f)); // need margin to account for floating point shifts because of scrolling
                var thisIsLarger = MediaResolution.IsLargerThanOrEqual(mediaResolution);
                var sameAspect = MediaResolution.Aspect.IsEquivalent(mediaResolution.Aspect, Tolerance.Offset(0.1f)); // need margin to account for floating point shifts because of scrolling
                var sameRotation = Rotation.IsEquivalent(rotation, Tolerance.Offset(0.1f));
                var sameBounds = normalizedBounds.IsEquivalent(NormalizedBounds);

                if (!sameRotation || !sameBounds)
                    return false;

                if (!sameSize)
                {
                    if (!matchLargerEntries || !thisIsLarger || !sameAspect)
                        return false;
                }

                return true;
            }

            public Extent NormalizedBounds { get; }
            public SizeI MediaResolution { get; }
            public float Rotation { get; }
            public SKImage Image { get; }
        }
    }
}
