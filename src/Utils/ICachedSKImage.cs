/*
 * A disposable holder that exposes a cached SKImage.
 */
using System;
using SkiaSharp;

namespace OblaRo.Utils
{
  public interface ICachedSKImage : IDisposable
  {
    SKImage Image { get; }
  }
}
