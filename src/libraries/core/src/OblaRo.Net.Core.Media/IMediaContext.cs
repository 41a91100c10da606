/*
 * Services an ImageMedia reaches through its context: file helpers, TIFF rasterizing, settings and
 * resolution rounding. It also receives the open and close notifications by which the context
 * tracks which media are open.
 */
using OblaRo.IO;
using OblaRo.Settings;
using OblaRo.Spatial;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    public interface IMediaContext
    {
        IFileManager FileManager { get; }
        ITiffRasterizer TiffRasterizer { get; }
        AppSettings AppSettings { get; }

        SizeI GetNearestMediaResolution(SizeI requested);
        Task UnloadMedia(string? path);
        void OnMediaOpened(ImageMedia media);
        void OnMediaClosed(ImageMedia media);
    }
}
