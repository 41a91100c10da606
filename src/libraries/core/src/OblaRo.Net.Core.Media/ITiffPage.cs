/*
 * An image source that reports its dimensions and takes and checks named stamps, like an image
 * file but without rotation.
 */
using OblaRo.Drawing;
using OblaRo.Settings;
using OblaRo.Spatial;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    public interface ITiffPage : IImageSource
    {
        Size GetDimensions();
        Task AddStamp(CanvasDrawing cd, string name, bool removePdfAnnotations = false, ExhibitStickerSettings? settings = null);
        bool HasStamp(string name);
    }
}
