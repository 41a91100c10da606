/*
 * An image source that reports its dimensions, takes named stamps drawn from a canvas drawing,
 * checks for them by name and rotates clockwise.
 */
using OblaRo.Drawing;
using OblaRo.Settings;
using OblaRo.Spatial;
using System.Threading;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    public interface IImageFile : IImageSource
    {
        Size GetDimensions();
        Task AddStamp(CanvasDrawing cd, string name, bool removePdfAnnotations = false, ExhibitStickerSettings? settings = null);
        bool HasStamp(string name);
        Task Rotate(Angle angleClockwise, CancellationToken token = default);
    }
}
