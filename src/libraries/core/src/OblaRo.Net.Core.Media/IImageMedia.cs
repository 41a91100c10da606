using System;
using OblaRo.Spatial;

namespace OblaRo.Media
{
    public interface IImageMedia
    {
        /// <summary>The decoded image's size in pixels.</summary>
        SizeI Resolution { get; }

        Size Size { get; }

        /// <summary>Takes a reference that keeps the open media loaded until it is disposed; false when the media is not open.</summary>
        bool TryHoldReferenceIfAny(out IMediaReference reference);
    }

    /// <summary>A held reference on open media, released by DisposeAsync.</summary>
    public interface IMediaReference : IAsyncDisposable
    {
    }

    public enum ImageEncoding
    {
        Png
    }

    public enum ImagePixelFormat
    {
        Argb
    }
}
