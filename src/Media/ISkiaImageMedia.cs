/*
 * Image media whose contents are held as disposable Skia image data.
 */
using SkiaSharp;

namespace OblaRo.Media
{
  public interface ISkiaImageMedia : IImageMedia
  {
    ISkiaImageData Data { get; }
  }
}
