/*
 * Wraps one TIFF file as a media page: it reports the pixel size from the width and length tags
 * and produces a scaled image stream for display. GetImage decodes the pixels itself, puts them
 * into top-down RGBA byte order, and passes them to MediaContext.TiffRasterizer at a size chosen
 * from the requested height. Stamps are not kept on TIFF pages: queries report none, and removal
 * completes at once.
 */
using BitMiracle.LibTiff.Classic;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.Settings;
using OblaRo.Spatial;
using SkiaSharp;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    [ServiceRegistration(serviceTypes: typeof(ITiffPage))]
    public class TiffPage : MediaFile<IImageMedia>, ITiffPage
    {
        public TiffPage(string path, IMediaContext mediaContext)
            : base(path, mediaContext)
        {
        }

        public Size GetDimensions()
        {
            // A null from Tiff.Open becomes a FileFormatException; only the first value of each
            // tag is used.
            using (var tif = Tiff.Open(Path, "r") ?? throw new FileFormatException("Failed to decode image stream."))
                return new Size(
                   tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(),
                   tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
        }

        public Task AddStamp(CanvasDrawing cd, string name, bool removePdfAnnotations = false, ExhibitStickerSettings settings = null)
        {
            throw new NotSupportedException();
        }
        public bool HasStamp(string name)
        {
            return false;
        }
        public Task RemoveStamps(string name, bool removePdfAnnotations = false)
        {
            return Task.CompletedTask;
        }
        public ExhibitStickerSettings GetStampSettings(string name)
        {
            return null;
        }

        /// <summary>
        /// Returns a new stream positioned at 0 that the caller owns. On any failure the stream is
        /// disposed before the exception is rethrown, and the timer is stopped either way.
        /// </summary>
        public Stream GetImage(IImageParameters parameters, int maxVerticalResolution = 4096, CancellationToken token = default)
        {
            var timer = PerformanceTimer.StartNew();
            var memoryStream = new MemoryStream();

            try
            {
                VerifyFile(token);

                using (var tif = Tiff.Open(Path ?? throw new FileNotFoundException(), "r") ?? throw new Exception("Failed to parse TIFF image."))
                {
                    var width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    var height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    var tiffSize = new SizeI(width, height);

                    // The byte size is computed in long so that large sizes cannot wrap, and it
                    // must fit in one array because four bytes per pixel are copied below.
                    // Example: 50000 × 50000 × 4 = 10^10 is rejected.
                    if (width <= 0 || height <= 0 || (long)width * height * 4 > Array.MaxLength)
                        throw new FileFormatException("Invalid TIFF image dimensions.");

                    // read the TIFF image into an int[] buffer
                    int pixelCount = width * height;
                    int[] pixelInts = new int[pixelCount];

                    if (!tif.ReadRGBAImage(width, height, pixelInts))
                        throw new Exception("Failed to read TIFF content.");

                    // TIFF images need to be vertically flipped
                    for (int y = 0; y < height / 2; y++)
                    {
                        // Swaps row y with row height-1-y because ReadRGBAImage fills its raster
                        // from the bottom row up. With height 5, rows 0↔4 and 1↔3 swap and row 2
                        // stays put.
                        int start = y * width;
                        int end = (height - y - 1) * width;
                        for (int x = 0; x < width; x++)
                        {
                            int scan0 = pixelInts[start + x];
                            int scan1 = pixelInts[end + x];
                            pixelInts[end + x] = scan0;
                            pixelInts[start + x] = scan1;
                        }
                    }

                    var pixelBytes = new byte[pixelCount * 4];
                    // libtiff packs red into the lowest byte of each int, so on a little-endian
                    // host the copied bytes run red, green, blue, alpha, the layout the rasterizer
                    // reads.
                    Buffer.BlockCopy(pixelInts, 0, pixelBytes, 0, pixelBytes.Length);
                    using var inStream = new MemoryStream(pixelBytes);

                    // The page is sized from the requested height, not the TIFF's, so it can scale
                    // up: a 2000x1000 TIFF with 4096 gives 8192x4096 before snapping to the
                    // nearest media resolution.
                    var pageHorzRes = (maxVerticalResolution * tiffSize.Aspect.Ratio).ToInt32();
                    var pageSize = new SizeI(pageHorzRes, maxVerticalResolution);
                    pageSize = MediaContext.GetNearestMediaResolution(pageSize);

                    inStream.Seek(0, SeekOrigin.Begin);
                    MediaContext.TiffRasterizer.RasterizeTiff(inStream, tiffSize, memoryStream, pageSize);

                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }
            catch (Exception)
            {
                memoryStream.Dispose();
                throw;
            }
            finally
            {
                timer.Stop(nameof(GetImage));
            }
        }
        /// <summary>
        /// Runs the base checks first, then rejects paths that FileManager does not accept as TIFF.
        /// </summary>
        protected override void VerifyFile(CancellationToken token)
        {
            base.VerifyFile(token);
            if (!FileManager.IsTiffPath(Path))
                throw new FileFormatException("Invalid image format.");
        }
    }
}
