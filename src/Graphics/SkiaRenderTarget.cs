/*
 * Keeps one offscreen Skia surface in 32-bit premultiplied BGRA and exposes its canvas for
 * drawing. BeginRender must succeed before Canvas is non-null or EncodeAsImage can snapshot. The
 * surface is reallocated only when the requested size changes, so repeated frames of one size
 * reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

using OblaRo;
using OblaRo.Media;
using OblaRo.Spatial;
using OblaRo.Extensions;

namespace OblaRo.Graphics
{
  public class SkiaRenderTarget : ISkiaRenderTarget
  {
    public virtual bool BeginRender(SizeI dimensions)
    {
      if (dimensions.IsEmpty)
      {
        return false;
      }

      var info = new SKImageInfo(dimensions.Width, dimensions.Height,
          SKColorType.Bgra8888,
          SKAlphaType.Premul);

      // On the first call SurfaceInfo is still its default value, so a surface is always created
      // then.
      if (info != SurfaceInfo)
      {
        // The old surface is disposed before being replaced so its pixel memory is released.
        Surface?.Dispose();
        Surface = CreateSurface(info);

        SurfaceInfo = info;
      }

      return true;
    }

    public virtual void EndRender(IEnumerable<ExtentI> dirty)
    {
      // nothing we need to do
    }

    public virtual void EncodeAsImage(Stream destination,
      ImageEncoding encoding = default)
    {
      if (Surface is not {} surface)
      {
        throw new InvalidOperationException("No content has been rendered.");
      }

      using var image = surface.Snapshot();
      // Quality 100 is passed to every format.
      using var data = image.Encode(encoding.ToSKEncodedImageFormat(), 100);

      data.SaveTo(destination);
    }

    /// <summary>
    /// Subclasses can override how the surface is allocated; the default makes a raster surface
    /// matching info.
    /// </summary>
    protected virtual SKSurface CreateSurface(SKImageInfo info)
    {
      return SKSurface.Create(info);
    }

    private SKSurface? Surface
    {
      get;
      set;
    }

    private SKImageInfo SurfaceInfo
    {
      get;
      set;
    }

    public SKCanvas? Canvas => Surface?.Canvas;
  }
}
