using OblaRo.Drawing;

namespace OblaRo.Media
{
    /// <summary>A copy of an image's pixels handed out by <see cref="ImageMedia.Edit"/>.</summary>
    public interface IImageContext
    {
        int Width { get; }
        int Height { get; }

        Color GetPixel(int x, int y);
    }
}
