/*
 * File-system helpers: classifying paths by extension, picking a free file name, and replacing a
 * file with retries. IsImagePath and IsTiffPath share HasExtension over fixed extension lists.
 * GetFirstAvailableFilePath checks both the disk and an optional set of names already handed out.
 * ReplaceWithRetries waits between attempts asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OblaRo.IO
{
    public interface IFileManager
    {
        bool IsFile(string path);

        bool IsImagePath(string? path);

        bool IsTiffPath(string? path);

        string GetFirstAvailableFilePath(string path, ICollection<string>? takenPaths = null);

        Task ReplaceWithRetries(string source, string destination);
    }

    public class FileManager : IFileManager
    {
        /// <summary>
        /// Lower-case and including the dot, matching what HasExtension compares against.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
        private static readonly string[] TiffExtensions = { ".tif", ".tiff" };
        private const int ReplaceAttempts = 5;

        /// <summary>Whether the path names an existing local file.</summary>
        public bool IsFile(string path)
        {
            return File.Exists(path);
        }

        public bool IsImagePath(string? path)
        {
            return HasExtension(path, ImageExtensions);
        }

        public bool IsTiffPath(string? path)
        {
            return HasExtension(path, TiffExtensions);
        }

        /// <summary>The path itself when no file and no taken path has it, else the first free "name (n).ext".</summary>
        public string GetFirstAvailableFilePath(string path, ICollection<string>? takenPaths = null)
        {
            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var candidate = path;
            // A candidate is taken if a file or folder exists there or the caller has already
            // reserved it. Numbering starts at 2, so report.pdf is followed by report (2).pdf,
            // then report (3).pdf.
            for (var number = 2; File.Exists(candidate) || Directory.Exists(candidate) || takenPaths?.Contains(candidate) == true; number++)
            {
                // Each candidate is built from the original name, not the previous candidate, so
                // suffixes do not pile up.
                candidate = Path.Combine(folder, $"{name} ({number}){extension}");
            }
            return candidate;
        }

        /// <summary>Moves source over destination, trying again while the destination is in use.</summary>
        public async Task ReplaceWithRetries(string source, string destination)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // Overwrites an existing destination.
                    File.Move(source, destination, true);
                    return;
                }
                catch (Exception ex) when (attempt < ReplaceAttempts && ex is IOException or UnauthorizedAccessException)
                {
                    // Only IO and access errors are retried, and only before the fifth attempt.
                    // The last failure, or any other exception, propagates. The waits grow as 100,
                    // 200, 300 and 400 ms.
                    await Task.Delay(100 * attempt).ConfigureAwait(false);
                }
            }
        }

        private static bool HasExtension(string? path, string[] extensions)
        {
            // Lowering makes the check case-insensitive. A path with no extension yields an empty
            // string and a null path yields null, and neither is in the list.
            return extensions.Contains(Path.GetExtension(path)?.ToLowerInvariant());
        }
    }
}
