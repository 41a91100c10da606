/*
 * Turns TIFF pixels into a PNG at a requested size. The path overload decodes the file into a
 * top-down RGBA byte buffer and passes it to the stream overload. That overload copies the buffer
 * into a Skia image, stretches it onto a surface of the output size, and encodes a snapshot to the
 * output stream.
 */
using BitMiracle.LibTiff.Classic;
using OblaRo.Spatial;
using SkiaSharp;
using System;
using System.IO;

namespace OblaRo.Media
{
    [ServiceRegistration(serviceTypes: typeof(ITiffRasterizer))]
    public class TiffRasterizer : ITiffRasterizer
    {
        public void RasterizeTiff(string tiffPath, Stream outStream, SizeI resolution)
        {
            using var tif = Tiff.Open(tiffPath, "r") ?? throw new FileFormatException("Failed to open TIFF image.");

            var width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            var height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            var tiffSize = new SizeI(width, height);

            // The same limits as in TiffPage.GetImage: positive sizes, and a buffer of width ×
            // height × 4 bytes that fits in one array.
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
            Buffer.BlockCopy(pixelInts, 0, pixelBytes, 0, pixelBytes.Length);
            using var inStream = new MemoryStream(pixelBytes);

            RasterizeTiff(inStream, tiffSize, outStream, resolution);
        }
        /// <summary>
        /// inStream must supply inResolution.Width × inResolution.Height × 4 bytes in RGBA order.
        /// The whole image is drawn into the full output rectangle, so differing aspect ratios are
        /// stretched rather than letterboxed.
        /// </summary>
        public void RasterizeTiff(Stream inStream, SizeI inResolution, Stream outStream, SizeI outResolution)
        {
            var inImageInfo = new SKImageInfo(inResolution.Width, inResolution.Height, SKColorType.Rgba8888);
            var outImageInfo = new SKImageInfo(outResolution.Width, outResolution.Height, SKColorType.Rgba8888);

            using (var image = SKImage.FromPixelCopy(inImageInfo, inStream))
            using (var surface = SKSurface.Create(outImageInfo))
            {
                surface.Canvas.DrawImage(image, new SKRectI(0, 0, outResolution.Width, outResolution.Height)); 
                surface.Canvas.Flush();

                // The encoded bytes are written to outStream, which is neither rewound nor closed
                // here.
                using (var snapShot = surface.Snapshot())
                using (var encoded = snapShot.Encode(SKEncodedImageFormat.Png, quality: 80))
                    encoded.SaveTo(outStream);
            }
        }
    }
}
