/*
 * Pools Skia surfaces by their image info, so same-sized scratch surfaces are reused instead of
 * reallocated. Getting a surface removes it from the pool, and disposing the returned entry hands
 * it back. When a matching surface is already pooled, the returned one is disposed instead. So at
 * most one idle surface is kept per size and format.
 */
using System.Collections.Concurrent;
using SkiaSharp;

namespace OblaRo.Utils;

public static class SKSurfaceCache {

	private static readonly ConcurrentDictionary<SKImageInfo, SKSurface> _cachedSurfaces = new();

	public static ICachedSKSurface GetSKSurface( SKImageInfo info ) {

		if (_cachedSurfaces.TryRemove( info, out var surface ) == false) 
			surface = CreateSurface( info );

		return new SKSurfaceCacheEntry( info, surface );
	}

	public static ICachedSKSurface GetSKSurface(int width, int height )
		=> GetSKSurface( new SKImageInfo(width, height) );

	private static SKSurface CreateSurface( SKImageInfo info )
		=> SKSurface.Create( info );

	private static bool TryAddToCache(SKSurfaceCacheEntry entry)
		=> _cachedSurfaces.TryAdd( entry.Info, entry.Surface );

	public class SKSurfaceCacheEntry( SKImageInfo info, SKSurface surface ) : DisposableObject, ICachedSKSurface {

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			// A false result means another surface with the same info was returned first, so this
			// one is released.
			if (TryAddToCache( this ) == false)
				Surface.Dispose();
		}

		public SKImage Snapshot()
			=> Surface.Snapshot();

		public SKImageInfo Info { get; } = info;
		public SKSurface Surface { get; } = surface;
		public SKCanvas Canvas => Surface.Canvas;
	}
}
