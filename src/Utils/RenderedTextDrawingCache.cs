/*
 * Renders a text drawing into an image and keeps it for reuse, with at most one idle image per
 * drawing. A lookup removes the image from the dictionary, so the caller has sole use of it.
 * Disposing the returned entry puts the image back, or disposes it if another image for the same
 * drawing was stored first. Rendering draws on a scratch surface borrowed from SKSurfaceCache.
 */
using System.Collections.Concurrent;
using SkiaSharp;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.Spatial;

namespace OblaRo.Utils;

public static class RenderedTextDrawingCache {

	private static readonly ConcurrentDictionary<TextDrawing, SKImage> _cachedDrawings = new();

	public static ICachedSKImage GetRenderedTextDrawing(TextDrawing drawing, Canvas canvas) {
		// Concurrent callers asking for the same drawing miss after the first removal, and each
		// renders its own copy.
		if (_cachedDrawings.TryRemove( drawing, out var image ))
			return new SKImageCacheEntry( drawing, image );
		image = CreateRenderedTextDrawing( drawing, canvas );
		return new SKImageCacheEntry( drawing, image );

	}

	private static SKImage CreateRenderedTextDrawing( TextDrawing drawing, Canvas canvas )
	{
		var transform = new TransformationMatrix(
			Matrix.CreateScaleMatrix( drawing.Transforms.ToResolution.Scale, Point.Origin ) );
		var style = drawing.Style.Transform( transform );
		using var paint = style.ToSKPaint();
		using var font = style.ToSKFont();
		var metrics = font.Metrics;
		// Line height is descent minus ascent (ascent is negative in Skia) plus leading, and the
		// width spans the whole canvas.
		int height = (metrics.Descent - metrics.Ascent + metrics.Leading).ToInt32();
		var width = canvas.CanvasContext.Resolution.Width;
		// Placing the baseline at minus ascent puts the tallest glyph tops at row zero.
		var y0 = -metrics.Ascent;
		using var cachedSurface = SKSurfaceCache.GetSKSurface( width, height );
		cachedSurface.Canvas.SetMatrix( transform.Inverse.ToSKMatrix() );
		cachedSurface.Canvas.Clear();
		cachedSurface.Canvas.DrawText( drawing.Text, 0, y0, font, paint );
		return cachedSurface.Snapshot();
	}

	private static bool TryAddToCache(SKImageCacheEntry entry)
		=> _cachedDrawings.TryAdd( entry.Drawing, entry.Image );

	public class SKImageCacheEntry ( TextDrawing drawing, SKImage image ) : DisposableObject, ICachedSKImage {
		
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			if (TryAddToCache( this ) == false)
				Image.Dispose();
		}

		public TextDrawing Drawing { get; } = drawing;
		public SKImage Image { get; } = image;
	}
}
