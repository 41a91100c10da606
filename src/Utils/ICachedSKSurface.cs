/*
 * A disposable holder for a cached surface's canvas and its snapshots.
 */
using System;
using SkiaSharp;

namespace OblaRo.Utils
{
  public interface ICachedSKSurface : IDisposable
  {
    SKCanvas Canvas { get; }

    SKImage Snapshot ();
  }
}
