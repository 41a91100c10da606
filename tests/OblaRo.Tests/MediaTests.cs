/*
 * Tests the media layer on real files written into a temporary folder: opening and scaling
 * SkiaImageMedia and its reference rules, SkiaRenderCache lookups and dirty rectangles, TIFF page
 * reading, SkiaImageFile reading, stamping and rotating, and drawing a MediaBrush fill. The write
 * helpers produce images whose top half is red and bottom half blue, so AssertTopRedBottomBlue and
 * single-pixel checks can tell scaling, orientation and rotation apart. All media in a test share
 * one MediaContext, and one test changes its settings. xUnit builds a new instance for each test,
 * and Dispose removes that test's folder.
 */
using BitMiracle.LibTiff.Classic;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Media;
using OblaRo.Spatial;
using OblaRo.Threading;
using SkiaSharp;
using Xunit;
using Color = OblaRo.Drawing.Color;
using Rectangle = OblaRo.Drawing.Rectangle;
using Size = OblaRo.Spatial.Size;

namespace OblaRo.Tests
{
    public class MediaTests : IDisposable
    {
        /// <summary>
        /// Created when the instance is built, so each test starts with an empty folder of its own.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("oblaro-media-").FullName;
        private readonly MediaContext _context = new MediaContext(new FileManager());

        public void Dispose() => Directory.Delete(_folder, true);

        private string PathOf(string name) => Path.Combine(_folder, name);

        /// <summary>Writes an image whose top half is red and bottom half blue.</summary>
        private string WriteImage(string name, int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            // Blue background with red over rows 0 up to height/2; for the 10-row images that is
            // rows 0..4.
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Blue);
                canvas.DrawRect(0, 0, width, height / 2f, new SKPaint { Color = SKColors.Red });
            }
            var path = PathOf(name);
            // The highest quality keeps JPEG output close to pure red and blue for the later
            // threshold checks.
            using (var data = bitmap.Encode(format, 100))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>Writes an RGB TIFF whose top half is red and bottom half blue.</summary>
        private string WriteTiff(string name, int width, int height)
        {
            var path = PathOf(name);
            // Uncompressed 8-bit RGB with contiguous samples and a single strip holding every row.
            using (var tif = Tiff.Open(path, "w"))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, width);
                tif.SetField(TiffTag.IMAGELENGTH, height);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.ROWSPERSTRIP, height);
                for (var y = 0; y < height; y++)
                {
                    var row = new byte[width * 3];
                    for (var x = 0; x < width; x++)
                        row[x * 3 + (y < height / 2 ? 0 : 2)] = 255;
                    tif.WriteScanline(row, y);
                }
            }
            return path;
        }

        private async Task<SkiaImageMedia> OpenMedia(IImageSource source, int desiredVerticalResolution = 4096)
        {
            // DesiredVerticalResolution is set before Open decodes the source; each open gets a
            // fresh ExecutionStatus.
            var media = new SkiaImageMedia(new ImageParameters { Source = source }, _context) { DesiredVerticalResolution = desiredVerticalResolution };
            await media.Open(new ExecutionStatus());
            return media;
        }

        private static void AssertTopRedBottomBlue(SKBitmap bitmap)
        {
            // Samples the middle column one pixel in from the top and bottom edges.
            Assert.Equal(SKColors.Red, bitmap.GetPixel(bitmap.Width / 2, 1));
            Assert.Equal(SKColors.Blue, bitmap.GetPixel(bitmap.Width / 2, bitmap.Height - 2));
        }

        [Fact]
        public async Task ImageMediaDecodesScalesSavesAndEditsItsImage()
        {
            var media = await OpenMedia(new SkiaImageFile(WriteImage("tall.png", 50, 500), _context), 100);
            // 500 rows exceed the desired 100, so the image is scaled by 100/500 = 0.2 and its 50
            // columns become 10.
            Assert.Equal(new SizeI(10, 100), media.Resolution);

            using (var saved = new MemoryStream())
            {
                // Save writes the scaled image, not the 50 by 500 source.
                media.Save(saved);
                saved.Position = 0;
                using var bitmap = SKBitmap.Decode(saved);
                Assert.Equal((10, 100), (bitmap.Width, bitmap.Height));
                AssertTopRedBottomBlue(bitmap);
            }

            Color top = default, bottom = default;
            // Edit hands the decoded image to the callback; rows 10 and 90 of the 100-row image
            // fall in the red and blue halves.
            media.Edit(image => { top = image.GetPixel(5, 10); bottom = image.GetPixel(5, 90); });
            Assert.Equal((255, 0, 0), (top.R, top.G, top.B));
            Assert.Equal((0, 0, 255), (bottom.R, bottom.G, bottom.B));

            var page = await OpenMedia(new TiffPage(WriteTiff("page.tif", 30, 20), _context), 40);
            // Scaling also enlarges: the 20-row TIFF at desired 40 is doubled, so 30 columns
            // become 60.
            Assert.Equal(new SizeI(60, 40), page.Resolution);
            page.Edit(image => Assert.Equal(255, image.GetPixel(30, 1).R));
        }

        [Fact]
        public async Task ImageMediaKeepsAnImageWithinTheMarginAndRefusesUseWithoutAReference()
        {
            var media = await OpenMedia(new SkiaImageFile(WriteImage("within.png", 30, 460), _context), 100);
            // Unlike the 500-row image, 460 rows at desired 100 keep their full size.
            Assert.Equal(new SizeI(30, 460), media.Resolution);

            // A held reference keeps the data alive across Close; only after the reference is
            // disposed does the media refuse further use.
            Assert.True(media.TryHoldReferenceIfAny(out var reference));
            await media.Close();
            Assert.NotNull(media.Data.Image);
            await reference.DisposeAsync();

            Assert.False(media.TryHoldReferenceIfAny(out _));
            // Data, Save and Edit all require a held reference once none remains.
            Assert.Throws<ReferenceRequiredException>(() => media.Data);
            Assert.Throws<ReferenceRequiredException>(() => media.Save(new MemoryStream()));
            Assert.Throws<ReferenceRequiredException>(() => media.Edit(_ => { }));

            var garbage = PathOf("garbage.png");
            File.WriteAllText(garbage, "not an image");
            // A text file with a png name makes Open fail with MediaException.
            await Assert.ThrowsAsync<MediaException>(() => OpenMedia(new SkiaImageFile(garbage, _context)));
        }

        [Fact]
        public void RenderCacheMatchesBoundsResolutionAndRotation()
        {
            var cache = new SkiaRenderCache();
            var bounds = new Extent(0, 0, 0.5f, 0.5f);
            using var image = SKImage.Create(new SKImageInfo(4, 4));
            // The entry is keyed by bounds, resolution and rotation.
            cache.AddImage(image, bounds, new SizeI(100, 50), 90);

            // A request one pixel wider still matches and returns the same image, while three
            // pixels wider, another rotation or other bounds all miss.
            Assert.True(cache.TryGetImage(bounds, new SizeI(101, 50), 90, out var found));
            Assert.Same(image, found);
            Assert.False(cache.TryGetImage(bounds, new SizeI(103, 50), 90, out _));
            Assert.False(cache.TryGetImage(bounds, new SizeI(100, 50), 180, out _));
            Assert.False(cache.TryGetImage(new Extent(0.5f, 0, 0.5f, 0.5f), new SizeI(100, 50), 90, out _));

            // The dirty rectangle starts unset; adding (0,0,10,10) and (20,5,10,10) gives their
            // union, left 0, top 0, right 30, bottom 15.
            Assert.False(cache.TryGetDirtyRect(out _));
            cache.AddDirtyRect(new Extent(0, 0, 10, 10));
            cache.AddDirtyRect(new Extent(20, 5, 10, 10));
            Assert.True(cache.TryGetDirtyRect(out var dirty));
            Assert.Equal((0f, 0f, 30f, 15f), (dirty.Left, dirty.Top, dirty.Width, dirty.Height));

            var copy = new SkiaRenderCache();
            // After CopyTo the stored image is found in the other cache too.
            cache.CopyTo(copy);
            Assert.True(copy.TryGetImage(bounds, new SizeI(100, 50), 90, out var copied));

            // Clearing the dirty rectangle leaves cached images in place, whereas Clear empties
            // the cache.
            cache.ClearDirtyRect();
            Assert.False(cache.TryGetDirtyRect(out _));
            Assert.False(cache.IsEmpty);
            cache.Clear();
            Assert.True(cache.IsEmpty);
            // The image reached through the copy still has a live native handle after the source
            // cache is cleared.
            Assert.NotEqual(IntPtr.Zero, copied.Handle);
        }

        [Fact]
        public void TiffPageAndRasterizerReadThePageRightSideUp()
        {
            var path = WriteTiff("page.tif", 30, 20);
            var page = new TiffPage(path, _context);
            var dimensions = page.GetDimensions();
            Assert.Equal((30f, 20f), (dimensions.Width, dimensions.Height));

            // A rendering 50 pixels high comes back as a PNG stream even though the source is a
            // TIFF.
            using (var stream = page.GetImage(new ImageParameters { Source = page }, 50))
            using (var codec = SKCodec.Create(stream))
            {
                Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
                using var bitmap = SKBitmap.Decode(codec);
                Assert.Equal((76, 50), (bitmap.Width, bitmap.Height));
                AssertTopRedBottomBlue(bitmap);
            }

            using (var stream = new MemoryStream())
            {
                // The rasterizer writes exactly the requested 8 by 6, and the red-over-blue check
                // shows the rows are not flipped.
                new TiffRasterizer().RasterizeTiff(path, stream, new SizeI(8, 6));
                stream.Position = 0;
                using var bitmap = SKBitmap.Decode(stream);
                Assert.Equal((8, 6), (bitmap.Width, bitmap.Height));
                AssertTopRedBottomBlue(bitmap);
            }

            Assert.False(page.HasStamp("Exhibit 1"));
            // TIFF pages report no stamp, and AddStamp is refused with NotSupportedException even
            // when given a null drawing.
            Assert.Throws<NotSupportedException>(() => { _ = page.AddStamp(null!, "Exhibit 1"); });
            var notTiff = new TiffPage(WriteImage("page.png", 4, 4), _context);
            // A PNG opened as a TiffPage, or a missing file, is rejected with FileFormatException.
            Assert.Throws<FileFormatException>(() => notTiff.GetImage(new ImageParameters { Source = notTiff }));
            Assert.Throws<FileFormatException>(() => new TiffRasterizer().RasterizeTiff(PathOf("missing.tif"), Stream.Null, new SizeI(8, 6)));
        }

        /// <summary>
        /// A 14-byte file header plus a 40-byte info header give the 54-byte pixel offset, and the
        /// thirteen ints after "BM" fill both headers. A positive height stores rows bottom-up, so
        /// the first half written becomes the bottom of the image, and the two pixel words give the
        /// same red-over-blue picture as the other helpers.
        /// </summary>
        private string WriteBmp(string name, int width, int height)
        {
            var path = PathOf(name);
            var pixelBytes = width * height * 4;
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write("BM"u8.ToArray());
            foreach (var value in new[] { 54 + pixelBytes, 0, 54, 40, width, height, 0x200001, 0, pixelBytes, 0, 0, 0, 0 })
                writer.Write(value);
            for (var row = 0; row < height; row++)
                for (var x = 0; x < width; x++)
                    writer.Write(row < height / 2 ? 0xFF0000FFu : 0xFFFF0000u);
            return path;
        }

        /// <summary>
        /// A pixel counts as dark only when every colour channel is below 60.
        /// </summary>
        private static bool IsDark(SKColor color) => color.Red < 60 && color.Green < 60 && color.Blue < 60;

        [Fact]
        public async Task ImageFileReadsStampsAndRotatesImages()
        {
            foreach (var path in new[] { WriteImage("read.png", 20, 10), WriteImage("read.jpg", 20, 10, SKEncodedImageFormat.Jpeg), WriteBmp("read.bmp", 20, 10) })
            {
                var file = new SkiaImageFile(path, _context);
                var dimensions = file.GetDimensions();
                Assert.Equal((20f, 10f), (dimensions.Width, dimensions.Height));
                using var image = file.GetImage();
                // GetImage yields a stream exactly as long as the file on disk.
                Assert.Equal(new FileInfo(path).Length, image.Length);
            }

            // This 20 by 40 file is first opened as media so the test can check what stamping does
            // to an open copy.
            var stampPath = WriteImage("stamp.png", 20, 40);
            var loaded = await OpenMedia(new SkiaImageFile(stampPath, _context));
            // The stamp rasterizing DPI is changed on the shared context before stamping.
            _context.AppSettings.ImageStamper.RasterizeDpi = 10;
            var sticker = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 200, 200)), Style = new FilledStyle { Fill = new SolidColorBrush { Color = new Color(255, 0, 255, 0) } } };
            var text = new TextDrawing { Text = "EXHIBIT", Shape = new Rectangle(new Extent(0, 0, 396, 150)) };
            text.Style.Format.FontSize = 150;
            text.Style.Fill = new SolidColorBrush { Color = Colors.Black };
            // The text is moved 500 units down inside the 200-unit green sticker.
            text.Transforms.ToParent = new Matrix(1, 0, 0, 1, 0, 500);
            sticker.Children.Add(text);
            // Stamping goes through a second SkiaImageFile on the same path, not through the
            // opened media.
            await new SkiaImageFile(stampPath, _context).AddStamp(sticker, "Exhibit 1");

            // After stamping, the media opened earlier on that file can no longer hand out a
            // reference.
            Assert.False(loaded.TryHoldReferenceIfAny(out _));
            using (var stamped = SKBitmap.Decode(stampPath))
            {
                // The stamped file is 55 by 110; green covers the top-left corner, the original
                // red and blue still show at (40,5) and (50,100), and the text leaves dark pixels
                // somewhere in rows 70..104.
                Assert.Equal((55, 110), (stamped.Width, stamped.Height));
                Assert.Equal(SKColors.Lime, stamped.GetPixel(5, 5));
                Assert.Equal(SKColors.Red, stamped.GetPixel(40, 5));
                Assert.Contains(Enumerable.Range(0, 55).SelectMany(x => Enumerable.Range(70, 35).Select(y => stamped.GetPixel(x, y))), IsDark);
                Assert.Equal(SKColors.Blue, stamped.GetPixel(50, 100));
            }
            // Stamping a JPEG is refused with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new SkiaImageFile(PathOf("read.jpg"), _context).AddStamp(sticker, "Exhibit 1"));

            var turned = new SkiaImageFile(PathOf("read.png"), _context);
            // A 90-degree turn makes the 20 by 10 image 10 by 20 with red on the right (x = 8) and
            // blue on the left (x = 1), so the turn is clockwise.
            await turned.Rotate(new Angle(90));
            using (var bitmap = SKBitmap.Decode(turned.Path))
            {
                Assert.Equal((10, 20), (bitmap.Width, bitmap.Height));
                Assert.Equal((SKColors.Red, SKColors.Blue), (bitmap.GetPixel(8, 10), bitmap.GetPixel(1, 10)));
            }
            // A further 270 degrees completes a full turn back to red over blue.
            await turned.Rotate(new Angle(270));
            using (var bitmap = SKBitmap.Decode(turned.Path))
                AssertTopRedBottomBlue(bitmap);
            var before = File.ReadAllBytes(turned.Path!);
            // Rotating by zero must leave the file's bytes exactly as they were.
            await turned.Rotate(new Angle(0));
            Assert.Equal(before, File.ReadAllBytes(turned.Path!));

            var bmp = new SkiaImageFile(PathOf("read.bmp"), _context);
            // The rotated file keeps its BMP encoding and shows the same clockwise result as the
            // PNG.
            await bmp.Rotate(new Angle(90));
            using (var codec = SKCodec.Create(bmp.Path))
            using (var bitmap = SKBitmap.Decode(codec))
            {
                Assert.Equal((SKEncodedImageFormat.Bmp, 10, 20), (codec.EncodedFormat, bitmap.Width, bitmap.Height));
                Assert.Equal((SKColors.Red, SKColors.Blue), (bitmap.GetPixel(8, 10), bitmap.GetPixel(1, 10)));
            }

            var jpeg = new SkiaImageFile(WriteImage("turn.jpeg", 20, 10, SKEncodedImageFormat.Jpeg), _context);
            // A half turn puts blue on top and red below; the thresholds allow for JPEG loss, and
            // the format stays JPEG.
            await jpeg.Rotate(new Angle(180));
            using (var codec = SKCodec.Create(jpeg.Path))
            using (var bitmap = SKBitmap.Decode(codec))
            {
                Assert.Equal((SKEncodedImageFormat.Jpeg, 20, 10), (codec.EncodedFormat, bitmap.Width, bitmap.Height));
                Assert.True(bitmap.GetPixel(10, 1).Blue > 200 && bitmap.GetPixel(10, 8).Red > 200);
            }

            File.WriteAllText(PathOf("notes.png"), "not an image");
            // Both reading dimensions and stamping reject a non-image file with
            // FileFormatException.
            Assert.Throws<FileFormatException>(() => new SkiaImageFile(PathOf("notes.png"), _context).GetDimensions());
            await Assert.ThrowsAsync<FileFormatException>(() => new SkiaImageFile(PathOf("notes.png"), _context).AddStamp(sticker, "Exhibit 1"));
        }

        [Fact]
        public async Task CanvasDrawingFilledWithMediaDrawsTheImageInItsViewportAndRotation()
        {
            // The 20 by 10 image is laid over a 40 by 20 viewport that matches the drawing's
            // rectangle.
            var brush = new MediaBrush
            {
                Media = await OpenMedia(new SkiaImageFile(WriteImage("media.png", 20, 10), _context)),
                Viewport = new Viewport { FullSize = new Size(40, 20), Bounds = new Extent(0, 0, 40, 20) }
            };
            var drawing = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 40, 20)), Style = new FilledStyle { Fill = brush } };
            // Offset (10,10) puts the filled rectangle at 10..49 by 10..29 on the 60 by 40 bitmap.
            drawing.Transforms.ToParent = new Matrix(1, 0, 0, 1, 10, 10);
            // Yellow multiplied over the blue half gives near black at (12,28), inside the
            // highlight's left 10 columns.
            var highlight = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 10, 20)), Style = new FilledStyle { Fill = new SolidColorBrush { Color = new Color(255, 255, 255, 0) }, BlendMode = BlendMode.Multiply } };
            var note = new CanvasDrawing { Shape = new Rectangle(new Extent(30, 0, 10, 20)), Style = new FilledStyle { Fill = new SolidColorBrush { Color = Colors.Black } } };
            drawing.Children.Add(highlight);
            drawing.Children.Add(note);

            // Draws onto a fresh white 60 by 40 bitmap, asserts the draw call returned true and
            // leaves disposal to the caller.
            SKBitmap Draw(Func<SKCanvas, bool> draw)
            {
                var bitmap = new SKBitmap(60, 40);
                using var canvas = new SKCanvas(bitmap);
                canvas.Clear(SKColors.White);
                Assert.True(draw(canvas));
                return bitmap;
            }

            using (var bitmap = Draw(canvas => canvas.Draw(drawing)))
            {
                Assert.Equal((SKColors.Red, SKColors.Blue), (bitmap.GetPixel(30, 12), bitmap.GetPixel(30, 28)));
                Assert.Equal((SKColors.White, SKColors.White), (bitmap.GetPixel(5, 5), bitmap.GetPixel(55, 35)));
                Assert.True(IsDark(bitmap.GetPixel(12, 28)));
                // The black note's columns 40..49 are expected to still show the image's red at
                // (45,12).
                Assert.Equal(SKColors.Red, bitmap.GetPixel(45, 12));
            }

            var regions = new ExtentCollection();
            regions.Add(new Extent(0, 0, 40, 20));
            // The sample points place the image at 0..39 by 0..19, without the drawing's (10,10)
            // offset. Each tuple gives where red and blue must show after rotating the brush: 90
            // puts red on the right, 180 below and 270 on the left.
            foreach (var (rotation, red, blue) in new[] { (90f, (30, 10), (15, 10)), (180f, (30, 16), (30, 4)), (270f, (15, 10), (30, 10)) })
            {
                brush.Rotation = rotation;
                using var bitmap = Draw(canvas => canvas.DrawUntransformed(drawing, regions));
                Assert.Equal((SKColors.Red, SKColors.Blue), (bitmap.GetPixel(red.Item1, red.Item2), bitmap.GetPixel(blue.Item1, blue.Item2)));
                // (45,25) lies outside both the region and the drawing, so it stays white.
                Assert.Equal(SKColors.White, bitmap.GetPixel(45, 25));
            }

            brush.Rotation = 0;
            // Two copies of the same brush are stacked at rows 0 and 20 and drawn with an empty
            // region collection.
            var stacked = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 60, 40)) };
            foreach (var top in new[] { 0f, 20f })
            {
                var image = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 40, 20)), Style = new FilledStyle { Fill = brush } };
                image.Transforms.ToParent = new Matrix(1, 0, 0, 1, 0, top);
                stacked.Children.Add(image);
            }
            // (20,22) and (20,38) fall in the second copy's red top and blue bottom, so each
            // child's offset applies and an empty collection still draws.
            using (var bitmap = Draw(canvas => canvas.DrawUntransformed(stacked, new ExtentCollection())))
                Assert.Equal((SKColors.Red, SKColors.Blue), (bitmap.GetPixel(20, 22), bitmap.GetPixel(20, 38)));
        }
    }
}
