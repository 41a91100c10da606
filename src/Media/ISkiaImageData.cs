/*
 * Disposable image data that exposes its pixel size and SKImage.
 */
using SkiaSharp;
using System;

namespace OblaRo.Media
{
  public interface ISkiaImageData : IDisposable
  {
    int Width { get; }

    int Height { get; }

    SKImage Image { get; }
  }
}
