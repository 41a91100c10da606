/*
 * Paints a tree of CanvasDrawing objects onto a SkiaSharp canvas, limited to the caller's
 * invalidated regions, and finds drawings that overlap a rectangle directly or through a chain of
 * other drawings. The public Draw and DrawUntransformed methods build a SkiaDrawingParameters and
 * call the recursive private Draw. For each level, Draw culls and clips to the regions, applies
 * the drawing's to-parent transform, paints it as a media image, text or shape, and then walks its
 * children. Ungrouped children recurse in ZIndex order, while blended closed shapes sharing a key
 * go to DrawMerged. One parameters instance, including its region collection, is shared by the
 * whole recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using OblaRo.Services;
using OblaRo.Collections;
using OblaRo.Utils;

namespace OblaRo.Extensions
{
    using Drawing;
    using Media;
    using Spatial;

    public static class SkiaDrawingExtensions
    {
        /// <summary>
        /// True only when the fill is a MediaBrush whose media implements ISkiaImageMedia; a null
        /// drawing gives false through the null-conditional chain.
        /// </summary>
        public static bool IsSkiaImage(this CanvasDrawing drawing)
        {
            return ((drawing?.GetFill() as MediaBrush)?.Media is ISkiaImageMedia);
        }

        /// <summary>
        /// Renderable means the drawing is itself a Skia image, or it is blended and its parent is
        /// a Skia image; null gives false.
        /// </summary>
        public static bool IsSkiaRenderable(this CanvasDrawing drawing)
        {
            return (drawing != null && IsSkiaImage(drawing)) || ((drawing?.IsBlended() ?? false) && (drawing?.Parent is { } && drawing.Parent.IsSkiaImage()));
        }

        /// <summary>
        /// Skips the root's own to-parent transform and switches DrawMedia to its viewport-clip
        /// mode, while the caller's regions still limit painting.
        /// </summary>
        public static bool DrawUntransformed(this SKCanvas canvas, CanvasDrawing drawing, ExtentCollection invalidatedRegions)
        {
            return Draw(canvas, drawing, new()
            {
                InvalidatedRegions = invalidatedRegions,
                DoNotTransformRoot = true,
                UseClipRectForMedia = true
            }, true);
        }

        /// <summary>
        /// With no parameters an empty region collection is used, so region bounds are empty and
        /// nothing is culled or clipped; the result is false if media anywhere in the tree could
        /// not be drawn.
        /// </summary>
        public static bool Draw(this SKCanvas canvas, CanvasDrawing drawing, SkiaDrawingParameters? parameters = null)
        {
            parameters ??= new()
            {
                InvalidatedRegions = new()
            };

            return Draw(canvas, drawing, parameters, true);
        }

        /// <summary>
        /// Returns true for invisible or culled drawings, false when this drawing's media fails or
        /// any individually drawn child returns false.
        /// </summary>
        private static bool Draw(this SKCanvas canvas, CanvasDrawing drawing, SkiaDrawingParameters parameters, bool isRoot)
        {
            // An invisible drawing counts as success and its whole subtree is skipped.
            if (!drawing.IsVisible) return true;

            // The ??= writes the new collection back into parameters, so all recursive calls share
            // one instance.
            var invalidatedRegions = parameters.InvalidatedRegions ??= new();
            var regions = invalidatedRegions.Bounds;
            var hasRegions = !regions.IsEmpty;
            // Culling uses only the union bounds of all regions, so a drawing lying between two
            // regions is still drawn and then clipped.
            if (hasRegions && !drawing.Bounds.IsOverlapping(regions)) return true;

            var children = drawing.Children.ReadOnly;
            var shape = drawing.Shape;
            var style = drawing.Style;
            var imgres = new SizeI(0, 0);

            if (hasRegions)
            {
                // One region clips by its rectangle; several are added to one path so the clip
                // follows each rectangle rather than their combined bounds.
                if (invalidatedRegions.Count == 1)
                {
                    canvas.ClipRect(invalidatedRegions.Bounds.ToSKRect(), SKClipOperation.Intersect);
                }
                else
                {
                    using var path = new SKPath();
                    foreach (var region in invalidatedRegions.GetExtents())
                    {
                        path.AddRect(region.ToSKRect(), SKPathDirection.Clockwise);
                    }
                    canvas.ClipPath(path, SKClipOperation.Intersect);
                }
            }

            // Kept so the finally block restores it, keeping each sibling's transform independent
            // of the others.
            var parentMatrix = canvas.TotalMatrix;
            // check isroot 
            if (!isRoot || !parameters.DoNotTransformRoot)
            {
                // PreConcat applies the drawing's local transform before the parent's matrix, and
                // children inherit the combined result.
                var mat = drawing.Transforms.ToParent.ToSKMatrix();
                canvas.SetMatrix(parentMatrix.PreConcat(mat));
            }
            try
            {
                // Media fills take this branch, text drawings the next, and every other drawing is
                // painted as a shape.
                if (style.TryGetMedia(out var media, out var viewport, out var rotation))
                {
                    imgres = media.Resolution;

                    // An empty resolution or a failed hold returns false before drawing anything,
                    // and children are skipped; the finally still restores the matrix.
                    if (imgres.IsEmpty || !media.TryHoldReferenceIfAny(out var refholder))
                        return false;

                    try
                    {
                        DrawMedia(canvas, media, viewport, rotation, parameters);

                        // note: must add some allowance here because bounds may actually be slightly smaller when rotated
                        if ((int)Math.Abs(rotation) % 90 > 10)
                        {
                            regions = invalidatedRegions.Bounds;
                        }
                        
                        // The stroke goes over the image; the fill is removed on a deep clone so
                        // the stroke paint cannot cover the media, and the drawing's own style
                        // stays unchanged.
                        if (style.HasStroke())
                        {
                            var strokeStyle = style;
                            if (strokeStyle is FilledStyle fillstyle)
                            {
                                var clone = (FilledStyle)fillstyle.Clone(deep: true);
                                clone.Fill = null;
                                strokeStyle = clone;
                            }

                            using var path = shape.ToSkPath(strokeStyle, out var paint);
                            using (paint)
                            {
                                paint.IsAntialias = true;
                                canvas.DrawPath(path, paint);
                            }
                        }
                    }
                    finally
                    {
                        // The release is started but not awaited; a fault is passed to
                        // HandleFaulted under the MemoryLeak aspect.
                        refholder.DisposeAsync().HandleFaulted(LogAspect.MemoryLeak);
                    }
                }
                else if (drawing is TextDrawing tdrawing)
                {
                    // With a text canvas, the text is rasterised through the cache and drawn at
                    // its bounds' top-left; without one it is drawn directly with a paint.
                    var textCanvas = tdrawing.Canvas;
                    if (textCanvas != null)
                    {
                        using var img = RenderedTextDrawingCache.GetRenderedTextDrawing(tdrawing, textCanvas);

                        var pt = tdrawing.Bounds.TopLeft.ToSKPoint();
                        canvas.DrawImage(img.Image, pt);
                    }
                    else
                    {
                        using var paint = tdrawing.Style.ToSKPaint();

                        paint.GetFontMetrics(out var metrics);

                        float x = 0;
                        // DrawText places the baseline at y, and Skia reports Ascent as negative,
                        // so an Ascent of -12 puts the baseline at 12 and the glyph tops near 0.
                        float y = -metrics.Ascent;

                        // The layout offset is added only when the flag is set and the layout is a
                        // PositionedLayout.
                        if (parameters.ApplyTextLayoutOffset && drawing.Layout is PositionedLayout layout)
                        {
                            x += layout.X;
                            y += layout.Y;
                        }

                        canvas.DrawText(tdrawing.Text, x, y, paint);

                        if (tdrawing.Style is TextStyle textStyle && textStyle.Format.IsUnderlined)
                        {
                            var width = paint.MeasureText(tdrawing.Text);
                            // The underline reuses the text paint; position and thickness fall
                            // back to 1 when the font metrics give none.
                            var ypos = y + (metrics.UnderlinePosition ?? 1);
                            paint.StrokeWidth = metrics.UnderlineThickness ?? 1;
                            canvas.DrawLine(x, ypos, x + width, ypos, paint);
                        }
                    }
                }
                else
                {
                    // Records whether the two-pass fill-then-stroke path ran; otherwise one
                    // combined path and paint are used.
                    var drawn = false;

                    if (style is FilledStyle filledStyle)
                    {
                        var fillBrush = filledStyle.Fill;
                        var strokeBrush = filledStyle.Stroke?.Brush;
                        if (fillBrush is { } && strokeBrush is { })
                        {
                            // Two passes happen only when both brushes exist and their predominant
                            // colours differ; equal colours fall through to the single pass.
                            if (fillBrush.PredominantColor != strokeBrush.PredominantColor)
                            {
                                // draw background so outlines don't overlap
                                var clone = shape.Clone(deep: true);
                                if (clone is Rectangle rect) // hack to make seamless border
                                {
                                    // For example a stroke thickness of 4 insets the clone by 1,
                                    // and a corner radius of 8 becomes 6.
                                    rect.Inset(filledStyle.Stroke.Thickness / 4);
                                    rect.CornerRadius *= 0.75f;
                                }

                                // Both the fill and the stroke follow the inset clone, not the
                                // drawing's own shape.
                                using var fillpath = clone.ToSkPath(style);
                                using (var fp = style.ToSKPaintFill())
                                {
                                    fp.IsAntialias = true;
                                    canvas.DrawPath(fillpath, fp);

                                    using var strokepath = clone.ToSkPath(style);

                                    using (var sp = style.ToSKPaintStroke())
                                    {
                                        sp.StrokeWidth /= 2; // needed or line thickness will become too large on non-retina scale
                                        sp.IsAntialias = true;
                                        canvas.DrawPath(strokepath, sp);

                                        drawn = true;
                                    }
                                }
                            }
                        }
                    }

                    if (!drawn)
                    {
                        // The second using disposes the paint that ToSkPath hands back.
                        using (var path = shape.ToSkPath(style, out var paint))
                        using (paint)
                        {
                            paint.IsAntialias = true;
                            canvas.DrawPath(path, paint);
                        }
                    }
                }

                // Children are painted after their parent, so they appear above it.
                if (children.Count == 0)
                    return true;

                var visible = new List<CanvasDrawing>();
                foreach (var child in children)
                {
                    // Unless ForceAll is set, only children that are Skia images, or blended over
                    // a Skia-image parent, are drawn here.
                    if (child.IsVisible && (parameters.ForceAll || child.IsSkiaRenderable()))
                    {
                        // This test uses the local regions value, which the media branch may have
                        // reassigned.
                        if (hasRegions && !child.Bounds.IsOverlapping(regions))
                        {
                            continue;
                        }
                        visible.Add(child);
                    }
                }

                if (visible.Count == 0) return true;

                // GroupBy keeps groups in order of first appearance, so ZIndex only orders
                // children inside one ungrouped group, not across groups.
                var groups = visible.GroupBy(r => new RenderGroupKey(r));

                var ok = true;
                foreach (var group in groups)
                {
                    // Ungrouped children recurse one by one with their own transforms; one failure
                    // sets ok to false but the rest still draw.
                    if (!group.Key.IsGrouped)
                    {
                        foreach (var child in group.OrderBy(x => x.ZIndex))
                        {
                            if (!Draw(canvas, child, parameters, false))
                            {
                                ok = false;
                            }
                        }
                        continue;
                    }

                    // DrawMerged applies no child transform and returns nothing, so a merged group
                    // never sets ok to false.
                    DrawMerged(canvas, group.ToReadOnly(), parameters);
                }
                return ok;
            }
            finally
            {
                // Running in finally also covers the early return after a media failure.
                canvas.SetMatrix(parentMatrix);
            }
        }

        /// <summary>
        /// Children merge only when blend mode, fill colour and opacity all match, and only blended
        /// closed shapes get a colour.
        /// </summary>
        private readonly struct RenderGroupKey
        {
            public readonly BlendMode BlendMode;
            public readonly Color? FillColor;
            public readonly float? Opacity;

            public RenderGroupKey(CanvasDrawing d)
            {
                BlendMode = d.Style.BlendMode;
                // A Normal blend or an open shape leaves colour and opacity null, so IsGrouped is
                // false and those children are drawn singly.
                if (BlendMode != BlendMode.Normal && d.Shape.IsClosed)
                {
                    FillColor = d.GetFill()?.PredominantColor;
                    Opacity = d.Style.Opacity;
                    return;
                }
                FillColor = null;
                Opacity = null;
            }

            public bool IsGrouped => BlendMode != BlendMode.Normal && FillColor.HasValue;
        }

        /// <summary>
        /// Unions the closed outlines into one path and fills it once with the first drawing's
        /// paint, so overlaps inside a blended group are blended once instead of once per shape.
        /// </summary>
        private static void DrawMerged(this SKCanvas canvas, IReadOnlyList<CanvasDrawing> drawings, SkiaDrawingParameters parameters)
        {
            // The whole group is skipped when its combined bounds miss the region bounds.
            var regions = parameters.InvalidatedRegions.Bounds;
            if (!regions.IsEmpty)
            {
                var drawingsBounds = Extent.GetBounds(drawings.Select(h => h.Bounds));
                if (!drawingsBounds.IsOverlapping(regions))
                {
                    return;
                }
            }
            using var paint = drawings[0].Style.ToSKPaint();
            paint.IsAntialias = true;

            // Starts empty; each union returns a new path and the previous one is disposed.
            var path = new SKPath();

            foreach (var h in drawings)
            {
                var pts = h.Shape.ToSkPointsClosed();
                // A shape with no points adds nothing to the union.
                if (pts.Count == 0) continue;

                using var outline = new SKPath();
                outline.MoveTo(pts[0]);

                foreach (var p in pts.Skip(1))
                {
                    outline.LineTo(p.X, p.Y);
                }

                outline.Close();
                using (var previous = path) path = previous.Op(outline, SKPathOp.Union);
            }

            using (path) canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Has two modes: with UseClipRectForMedia it clips to the viewport and maps regions back
        /// to image pixels; otherwise it samples the viewport bounds scaled by the height ratio.
        /// </summary>
        private static void DrawMedia(this SKCanvas canvas, ISkiaImageMedia media, Viewport viewport, float rotation, SkiaDrawingParameters parameters)
        {
            // A failed hold returns without drawing and without signalling the caller.
            if (media == null || !media.TryHoldReferenceIfAny(out var handle)) return;
            try
            {
                var image = media?.Data?.Image;
                Guard.IsNotNull(image, nameof(image));

                var regions = (parameters.InvalidatedRegions ?? new()).Bounds;

                // The region corners are rotated by -rotation about the media centre, and each
                // side is pushed out by how far the rotated corners reach past it before painting
                // white.
                if ((rotation % 90) != 0 && !regions.IsEmpty)
                {
                    // draw a little sampling outside the regions so that
                    // the sampling doesn't cut off edges when transformed

                    var center = media.Size.ToPoint() / 2;
                    var rotmat = Matrix.CreateRotationMatrix(-rotation, center);

                    var points = regions.ToPoints().SelectToArray(p => p.Transform(rotmat));
                    var thicknessLeft = Math.Abs(regions.Left - points.Min(p => p.X));
                    var thicknessRight = Math.Abs(regions.Right - points.Max(p => p.X));
                    var thicknessTop = Math.Abs(regions.Top - points.Min(p => p.Y));
                    var thicknessBottom = Math.Abs(regions.Bottom - points.Max(p => p.Y));
                    regions = regions.Expand(new(thicknessLeft, thicknessTop, thicknessRight, thicknessBottom));
                    using var paint = new SKPaint()
                    {
                        Color = SKColors.White
                    };

                    canvas.DrawRect(regions.ToSKRect(), paint);
                }

                if (parameters.UseClipRectForMedia)
                {
                    var mediaBounds = new Extent(Point.Origin, media.Resolution.ToSize());
                    var viewportRect = new Extent(Point.Origin, viewport.FullSize);

                    // Save and Restore bracket the clip, and the matrix is also set back
                    // explicitly before Restore.
                    canvas.Save();
                    canvas.ClipRect(viewportRect.ToSKRect(), SKClipOperation.Intersect);

                    // image is to be rotated after being clipped

                    var state = canvas.TotalMatrix;
                    canvas.Rotate(rotation, viewportRect);

                    // if invalidated regions - limit source regions to image
                    if (!regions.IsEmpty)
                    {
                        // A 180 degree rotation mirrors the region against the viewport: in a
                        // 100-wide viewport a region spanning x 10 to 30 starts at 100 - 30 = 70.
                        if (rotation.IsBetween(135, 225))
                        {
                            // 180
                            regions = new(
                                viewportRect.Right - regions.Right,
                                viewportRect.Bottom - regions.Bottom,
                                regions.Width,
                                regions.Height);
                        }

                        // For 90 and 270 degrees width and height swap places and are scaled by
                        // the viewport's aspect ratio.
                        if (rotation.IsBetween(45, 135))
                        {
                            // 90
                            var aspect = viewportRect.Aspect.Ratio;
                            regions = new(
                                regions.Top * aspect,
                                (viewportRect.Right - regions.Right) / aspect,
                                regions.Height * aspect,
                                regions.Width / aspect);
                        }
                        else if (rotation.IsBetween(225, 315))
                        {
                            // 270
                            var aspect = viewportRect.Aspect.Ratio;
                            regions = new(
                                (viewportRect.Bottom - regions.Bottom) * aspect,
                                regions.Left / aspect,
                                regions.Height * aspect,
                                regions.Width / aspect);
                        }

                        // Dividing by the viewport size gives fractions; for example left 50 in a
                        // 200-wide viewport is 0.25, which on 800-pixel media becomes source x
                        // 200.
                        var sourceRegions = regions.Scale(1 / viewportRect.Size.ToVector());

                        mediaBounds = sourceRegions.Scale(mediaBounds.Width, mediaBounds.Height);
                        var sourceRect = mediaBounds.ToSKRect();
                        var destRect = regions.ToSKRect();

                        using var paint = new SKPaint()
                        {
                            IsAntialias = false,
                        };
                        canvas.DrawImage(image, sourceRect, destRect, paint);
                    }
                    else
                    {
                        // When rotated, the clip area is cleared to white first so corners the
                        // rotated image leaves uncovered are white.
                        if (!rotation.IsEquivalentToZero()) canvas.Clear(SKColors.White);
                        var destRect = viewportRect.ToSKRect();
                        using var paint = new SKPaint()
                        {
                            IsAntialias = false,
                        };
                        canvas.DrawImage(image, destRect, paint);
                    }

                    canvas.SetMatrix(state);
                    canvas.Restore();

                    return;
                }

                using (var paint = new SKPaint()
                {
                    IsAntialias = false,
                })
                {
                    // Scale is viewport full height over media height; with 500 and 1000 it is
                    // 0.5, so viewport bounds are doubled to get the source rectangle in pixels.
                    var vprect = viewport.Bounds.ToSKRect();

                    var scale = viewport.FullSize.Height / media.Resolution.Height;

                    var sample = viewport.Bounds.Scale(1 / scale);

                    canvas.DrawImage(image, sample.ToSKRect(), vprect, paint);
                }
            }
            finally
            {
                handle.DisposeAsync().HandleFaulted(LogAspect.MemoryLeak);
            }
        }



        /// <summary>
        /// Succeeds only for a FilledStyle whose fill is a MediaBrush with ISkiaImageMedia and a
        /// non-null viewport; rotation is 0 when there is no brush.
        /// </summary>
        private static bool TryGetMedia(this Style style, out ISkiaImageMedia? media, out Viewport? viewport, out float rotation)
        {
            var mbrush = (style as FilledStyle)?.Fill as MediaBrush;
            media = mbrush?.Media as ISkiaImageMedia;
            viewport = mbrush?.Viewport;
            rotation = mbrush?.Rotation ?? 0;
            return media is { } && viewport is { };
        }

        /// <summary>
        /// Searches with d's bounds; d itself is returned too if it is in the sequence and
        /// overlaps.
        /// </summary>
        public static IReadOnlyArray<CanvasDrawing> WhereOverlapping(this IEnumerable<CanvasDrawing> other, CanvasDrawing d, OverlapCriteria criteria = OverlapCriteria.Area)
        {
            return WhereOverlapping(other, d.Bounds, criteria);
        }

        /// <summary>
        /// The copy lets the recursion remove matches without changing the caller's sequence.
        /// </summary>
        public static IReadOnlyArray<CanvasDrawing> WhereOverlapping(this IEnumerable<CanvasDrawing> items, Extent bounds, OverlapCriteria criteria = OverlapCriteria.Area)
        {
            var drawings = new List<CanvasDrawing>(items);
            return GetOverlapping(bounds, drawings, criteria);
        }

        /// <summary>
        /// Collects drawings overlapping the bounds, then searches the rest for ones overlapping
        /// those, so if A overlaps the bounds and B only overlaps A, both are returned.
        /// </summary>
        private static IReadOnlyArray<CanvasDrawing> GetOverlapping(Extent bounds, List<CanvasDrawing> drawings, OverlapCriteria criteria)
        {
            // Empty input or empty bounds give the shared empty array.
            if (drawings.Count == 0 || bounds.IsEmpty)
            {
                return ReadOnlyArray<CanvasDrawing>.Empty;
            }

            // Drawings with empty bounds never match.
            var overlapping = drawings.Where(o => !o.Bounds.IsEmpty && o.Bounds.IsOverlapping(bounds, criteria)).ToList();

            // Matches leave the shared pool before recursing, so each drawing is returned at most
            // once and the recursion ends.
            drawings.RemoveEach(overlapping, false);

            var result = new List<CanvasDrawing>(overlapping);
            // Recursion stops once the pool is empty.
            if (drawings.Count > 0)
            {
                foreach (var o in overlapping)
                {
                    var items = GetOverlapping(o.Bounds, drawings, criteria);
                    result.AddRange(items);
                }
            }
            return result.AsReadOnlyArray();
        }
    }
}
