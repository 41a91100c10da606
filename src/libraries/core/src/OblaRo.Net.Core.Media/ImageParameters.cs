/*
 * Names the image source an ImageMedia is opened from, as a settable class behind a read-only
 * interface.
 */
namespace OblaRo.Media
{
    public interface IImageParameters
    {
        IImageSource Source { get; }
    }

    public class ImageParameters : IImageParameters
    {
        public IImageSource Source { get; set; }
    }
}
