/*
 * Ties a media file's path to the media context that supplies its file manager. VerifyFile stops
 * first on cancellation, then throws FileNotFoundException when the path is null or the file
 * manager does not report it as a file.
 */
using OblaRo.IO;
using System.IO;
using System.Threading;

namespace OblaRo.Media
{
    /// <summary>A media file on disk that opens as media of type <typeparamref name="T"/>.</summary>
    public class MediaFile<T>
    {
        public MediaFile(string path, IMediaContext mediaContext)
        {
            Path = path;
            MediaContext = mediaContext;
        }

        public string? Path { get; }
        public IMediaContext MediaContext { get; }
        /// <summary>
        /// Read through the context on each access, so it always follows the file manager the
        /// context returns.
        /// </summary>
        protected IFileManager FileManager => MediaContext.FileManager;

        protected virtual void VerifyFile(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (Path is null || !FileManager.IsFile(Path))
                throw new FileNotFoundException("The media file does not exist.", Path);
        }
    }
}
