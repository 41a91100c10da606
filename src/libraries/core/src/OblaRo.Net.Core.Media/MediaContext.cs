/*
 * The default media context. It keeps the list of currently open ImageMedia, fed by their open and
 * close notifications, so that UnloadMedia can close every media read from a given file. The list
 * is guarded by locking on itself.
 */
using OblaRo.IO;
using OblaRo.Settings;
using OblaRo.Spatial;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    public class MediaContext : IMediaContext
    {
        private readonly List<ImageMedia> _openMedia = new List<ImageMedia>();

        public MediaContext(IFileManager fileManager)
        {
            FileManager = fileManager;
        }

        public IFileManager FileManager { get; }
        public ITiffRasterizer TiffRasterizer { get; } = new TiffRasterizer();
        public AppSettings AppSettings { get; } = new AppSettings();

        /// <summary>The size with each side rounded to the nearest even pixel count, as video encoders need.</summary>
        public SizeI GetNearestMediaResolution(SizeI requested)
        {
            // Each side is made even. See ToEven for the rounding.
            return new SizeI(ToEven(requested.Width), ToEven(requested.Height));
        }

        /// <summary>Closes every open media read from the file at <paramref name="path"/>.</summary>
        public async Task UnloadMedia(string? path)
        {
            if (path is null)
                return;

            // Both sides are turned into full paths, so relative and absolute spellings of the
            // same file match. The string comparison is case-sensitive.
            var fullPath = Path.GetFullPath(path);
            ImageMedia[] loaded;
            lock (_openMedia)
            {
                // The snapshot is taken under the lock and closed after it. Close can call
                // OnMediaClosed, which removes from the list, and an await cannot sit inside a
                // lock.
                loaded = _openMedia.Where(m => m.Parameters.Source.Path is { } p && Path.GetFullPath(p) == fullPath).ToArray();
            }
            foreach (var media in loaded)
                await media.Close();
        }

        public void OnMediaOpened(ImageMedia media)
        {
            lock (_openMedia)
            {
                // Reopening the same media does not add it twice.
                if (!_openMedia.Contains(media))
                    _openMedia.Add(media);
            }
        }

        public void OnMediaClosed(ImageMedia media)
        {
            // Removing media that is not in the list does nothing.
            lock (_openMedia)
                _openMedia.Remove(media);
        }

        private static int ToEven(int value)
        {
            // Halves, rounds halves away from zero, doubles, then clamps to at least 2. For
            // example, 101 gives 102, 99 gives 100 (49.5 rounds to 50), and both 1 and 0 give 2.
            return Math.Max(2, (int)Math.Round(value / 2.0, MidpointRounding.AwayFromZero) * 2);
        }
    }
}
