/*
 * Draws a tree of drawings onto a Skia render target. Render skips a drawing whose render is
 * already valid for this renderer and must run on the dispatcher's thread. It sizes the target
 * from the context resolution, clears it to black, and marks the whole frame dirty. RenderInternal
 * then recurses depth-first, and each node's transform composes with its parent's. Failures are
 * logged, and the target's EndRender runs in every case.
 */
using System;
using System.Collections.Generic;

using SkiaSharp;
using OblaRo.Drawing;
using OblaRo.Spatial;
using OblaRo.Threading;
using OblaRo.Extensions;

namespace OblaRo.Graphics;

public class SkiaRenderer : Renderer
{
  public SkiaRenderer() : this(new SkiaRenderTarget()) {}
  public SkiaRenderer(IDispatcher dispatcher) : this(new SkiaRenderTarget(), dispatcher) {}
  public SkiaRenderer(ISkiaRenderTarget target) : this(target, SynchronousDispatcher.Default) {}
  public SkiaRenderer(ISkiaRenderTarget target, IDispatcher dispatcher) : base(target, dispatcher) {}

  public override void Render(ICanvas canvas)
  {
    Render(canvas, canvas.CanvasContext);
  }

  public override void Render(IDrawing drawing, ICanvasContext ctx)
  {
    // quick check
    if (drawing.IsRenderValid(RendererId))
    {
      // nothing to do!
      return;
    }

    // these operations are only valid in the context
    // of the rendering thread
    Dispatcher.ThrowIfNotSynchronized();

    var regions = new List<ExtentI>();
    try
    {
      var dimensions = GetDimensions(drawing, ctx);
      // An empty resolution returns here, and the finally block still calls EndRender with an
      // empty region list.
      if (!Target.BeginRender(dimensions))
      {
        return;
      }

      // The full frame is reported dirty, since the canvas is cleared and redrawn each time.
      regions.Add(new ExtentI(dimensions));

      Target.Canvas.Clear(SKColors.Black);
      // Invalidating the layout makes RenderInternal call ValidateLayout on the root before it
      // draws.
      drawing.InvalidateLayout();
      RenderInternal(drawing, ctx, Target.Canvas, regions);
    }
    catch (Exception ex)
    {
      // The exception is logged rather than rethrown, so the caller sees the failure as a no-op.
      Log.Handle(ex, LogAspect.Renderer, true);
    }
    finally
    {
      Target.EndRender(regions);
    }
  }

  protected void RenderInternal(IDrawing drawing, ICanvasContext ctx, SKCanvas canvas, List<ExtentI> dirty)
  {
    // quick check
    if (drawing.IsRenderValid(RendererId))
    {
      // nothing to do!
      return;
    }

    // validate the layout of the DrawingNode
    if (!drawing.IsLayoutValid())
    {
      drawing.ValidateLayout();
    }

    // should be good to go at this point
    try
    {
      canvas.Save();

      Matrix matrix = drawing.LayoutTransform.ToMatrix();
      var skMatrix = matrix.ToSKMatrix();

      var currentMatrix = canvas.TotalMatrix;
      // PreConcat applies the node's transform before the accumulated parent matrix. A child at an
      // offset of (10,0) inside a parent at (100,0) therefore lands at x=110.
      var newMatrix = currentMatrix.PreConcat(skMatrix);
      canvas.SetMatrix(newMatrix);

      // fill
      RenderFill(drawing, canvas);

      // draw children (those in the visual tree)
      foreach (var child in drawing.Children)
      {
            // Children share the canvas state set above, so they inherit this node's transform.
            RenderInternal(child, ctx, canvas, dirty);
      }

      // stroke
      RenderStroke(drawing, canvas);

      // record the version of the render
      drawing.ValidateRender(RendererId);
    }
    finally
    {
      // Restoring in finally undoes this node's matrix even on an exception, so siblings start
      // from the parent's matrix.
      canvas.Restore();
    }
  }

  protected void RenderFill(IDrawing drawing, SKCanvas canvas)
  {
    var bounds = drawing.Shape.Bounds;
    if (bounds.IsEmpty)
    {
      return;
    }

    using var fill = new SKPaint { Color = Colors.White.ToSKColor()};
    // This overload takes left, top, width and height rather than right and bottom.
    canvas.DrawRect(
         bounds.Left, bounds.Top,
         bounds.Width, bounds.Height,
         fill);
  }

  protected void RenderStroke(IDrawing drawing, SKCanvas canvas)
  {
  }

  protected void RenderTestInternal(IDrawing drawing, SKCanvas canvas)
  {
    using var paint = new SKPaint { Color = GetNextColor().ToSKColor()};
    // Each call draws an oval centred at (960,540) in the next color, then steps both radii by
    // their offsets.
    canvas.DrawOval(960, 540, radiusX, radiusY, paint);
    radiusX += radiusXOffset;
    // radiusX starts at 960, becomes 970 and flips to -10. It then descends to 410 and flips back,
    // so it bounces within 410 to 970.
    if (radiusX < 420 || radiusX > 960)
    {
      radiusXOffset = -radiusXOffset;
    }
    radiusY += radiusYOffset;
    // radiusY bounces the same way, starting at 540 and ranging from -10 to 550.
    if (radiusY < 0 || radiusY > 540)
    {
      radiusYOffset = -radiusYOffset;
    }
  }

  /// <summary>
  /// Only the context resolution is used; the drawing does not affect the size.
  /// </summary>
  private static SizeI GetDimensions(IDrawing drawing, ICanvasContext ctx)
  {
    return ctx.Resolution;
  }

  private Color GetNextColor()
  {
    var color = Color.FromHsl(hue, 0.5f, 0.5f);

    hue += 75;
    // hue steps 0, 75, 150, 225, 300, then 375 resets it to 0, so five colors repeat.
    if (hue > 360)
    {
      hue = 0;
    }
    return color;
  }

  private float hue;

  private float radiusX = 960;
  private float radiusXOffset = 10;
  private float radiusY = 540;
  private float radiusYOffset = 10;


  /// <summary>
  /// The cast succeeds for every constructor here, since each one passes an ISkiaRenderTarget to
  /// the base.
  /// </summary>
  public ISkiaRenderTarget Target => (ISkiaRenderTarget) base.Target;
}
