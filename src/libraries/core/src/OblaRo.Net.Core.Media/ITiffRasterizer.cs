/*
 * Rasterizes a TIFF, read from a path or from a stream, into an output stream at a given
 * resolution.
 */
using OblaRo.Spatial;
using System.IO;

namespace OblaRo.Media
{
    public interface ITiffRasterizer
    {
        void RasterizeTiff(string tiffPath, Stream outStream, SizeI resolution);
        void RasterizeTiff(Stream inStream, SizeI inResolution, Stream outStream, SizeI outResolution);
    }
}
