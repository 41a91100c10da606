/*
 * A render target that exposes a Skia canvas for one render pass at a time.
 */
using OblaRo;
using OblaRo.Spatial;
using SkiaSharp;
using System.Collections.Generic;

namespace OblaRo.Graphics
{
  public interface ISkiaRenderTarget : IRenderTarget
  {
    /// <summary>
    /// Starts a pass at the given pixel size; the returned flag reports whether the pass began.
    /// </summary>
    bool BeginRender ( SizeI dimensions );

    /// <summary>
    /// Ends the pass, passing the regions that were redrawn.
    /// </summary>
    void EndRender ( IEnumerable<ExtentI> dirty );

    SKCanvas Canvas { get; }
  }
}
