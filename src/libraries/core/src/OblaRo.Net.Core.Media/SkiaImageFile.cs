/*
 * Wraps an image file on disk: reads it back as raw bytes, checks its extension, reports its pixel
 * size, and rewrites it in place after stamping or rotating. Both rewriting methods follow the
 * same path. They decode with SkiaSharp, draw onto a new RGBA surface, encode in the format chosen
 * from the extension, write a sibling temporary file, unload the media for the path, then replace
 * the original. Stamp lookup and removal do nothing here: HasStamp reports false and
 * GetStampSettings returns null.
 */
using SkiaSharp;
using OblaRo;
using OblaRo.Extensions;
using OblaRo.Spatial;
using OblaRo.Drawing;
using OblaRo.IO;
using OblaRo.Settings;
using OblaRo.Collections;

namespace OblaRo.Media;

[ServiceRegistration(ServiceInstanceScope.Transient, typeof(IImageFile))]
public class SkiaImageFile : MediaFile<IImageMedia>, IImageFile
{
    #region Constructors
    public SkiaImageFile(string path, IMediaContext mediaContext) : base(path, mediaContext) { }
    #endregion

    #region Methods
    public Stream GetImage(IImageParameters? parameters = null, int maxVerticalResolution = 4096, CancellationToken token = default)
    {
        // The stream holds the file's encoded bytes unchanged, with no decoding or resizing, and a
        // null Path throws before any read.
        return new MemoryStream(File.ReadAllBytes(Path ?? throw new Exception("No path specified."))) { Position = 0 };
    }

    protected override void VerifyFile(CancellationToken token)
    {
        // Base checks run first, so the extension check is reached only if they pass.
        base.VerifyFile(token);

        if (!FileManager.IsImagePath(Path))
        {
            throw new FileFormatException("Invalid image format.");
        }
    }

    public Size GetDimensions()
    {
        using var stream = GetImage();
        // The whole image is decoded just to read its size, and a null decode result becomes a
        // FileFormatException.
        using var image = SKImage.FromEncodedData(stream) ?? throw new FileFormatException("Failed to decode image stream.");

        return new Size(image.Width, image.Height);
    }

    public ExhibitStickerSettings? GetStampSettings(string name) => null;

    public async Task AddStamp(CanvasDrawing cd, string name, bool removePdfAnnotations = false, ExhibitStickerSettings? settings = null)
    {
        // Only PNG input passes, so GetSKEncodedImageFormat below always picks PNG for the stamped
        // output.
        if (!Path!.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Can only stamp pngs");
        }

        using var inputImageStream = GetImage();
        using var inputImage = SKImage.FromEncodedData(inputImageStream) ?? throw new FileFormatException("Failed to decode image stream.");

        // make a transparent surface the same size as this image, but up-scaled to printer quality
        var inputImageDimensions = new SizeI(inputImage.Width, inputImage.Height);
        // At 300 DPI the surface is 3300 pixels tall whatever the source resolution, and the width
        // follows from the aspect ratio, rounded up.
        var pixelHeight = MediaContext.AppSettings.ImageStamper.RasterizeDpi * 11; // specify height in inches
        var pixelWidth = (int)Math.Ceiling(pixelHeight * inputImageDimensions.Aspect.Ratio);
        var outputImageDimensions = new SizeI(pixelWidth, pixelHeight);
        var surfaceProperties = new SKImageInfo(outputImageDimensions.Width, outputImageDimensions.Height, SKColorType.Rgba8888);
        using var surface = SKSurface.Create(surfaceProperties);

        // draw the original image onto the new surface
        var sourceRect = new SKRect(0, 0, inputImageDimensions.Width, inputImageDimensions.Height);
        var destRect = new SKRect(0, 0, surfaceProperties.Width, surfaceProperties.Height);
        using (var paint = new SKPaint())
        {
            paint.FilterQuality = SKFilterQuality.High;
            // The source is stretched over the whole surface, scaling it up or down to the target
            // size.
            surface.Canvas.DrawImage(inputImage, sourceRect, destRect, paint); 
        }

        // draw the sticker workspace onto the new surface
        var skiaDrawingParameters = new SkiaDrawingParameters()
        {
            ForceAll = true,
            DoNotTransformRoot = true
        };

        // Because pixelHeight is RasterizeDpi times 11, dividing by 792 reduces to RasterizeDpi /
        // 72, so 792 drawing units span the full surface height; at 300 DPI the factor is about
        // 4.17.
        var stampMatrix = new ScaleTranslateMatrix(new Vector(pixelHeight / 792f));
        surface.Canvas.SetMatrix(stampMatrix);

        surface.Canvas.Draw(cd, skiaDrawingParameters);

        // encode in the file's format
        using var final = surface.Snapshot();
        using var encoded = final.Encode(GetSKEncodedImageFormat(), 100);

        var ext = System.IO.Path.GetExtension(Path);
        // For photo.png this yields photo.stamping.png beside the original, and CreateNew below
        // throws rather than overwrite an existing file.
        var tempPath = FileManager.GetFirstAvailableFilePath(System.IO.Path.ChangeExtension(Path, ".stamping" + ext));

        using (var stream = new FileStream(tempPath, FileMode.CreateNew))
        {
            encoded.SaveTo(stream);
        }

        // The media for this path is unloaded before the temporary file replaces the original.
        await MediaContext.UnloadMedia(Path);
        await FileManager.ReplaceWithRetries(tempPath, Path);
    }

    public bool HasStamp(string name) => false;

    public Task RemoveStamps(string name, bool removePdfAnnotations = false)
    {
        return Task.CompletedTask;
    }

    public async Task Rotate(Angle angleClockwise, CancellationToken token = default)
    {
        // Angles under a hundredth of a degree either way leave the file untouched.
        if (Math.Abs(angleClockwise.Degrees) < 0.01)
        {
            return;
        }

        using var inputImageStream = GetImage(token: token);
        using var inputImage = SKImage.FromEncodedData(inputImageStream) ?? throw new FileFormatException("Failed to decode image stream.");

        // make a surface
        var inputImageDimensions = new SizeI(inputImage.Width, inputImage.Height);
        var inputHeight = inputImage.Height;
        var inputWidth = inputImage.Width;
        // For transposing angles the output swaps width and height, so a 400x200 image gets a
        // 200x400 surface.
        if (angleClockwise.IsTransposed) (inputHeight, inputWidth) = (inputWidth, inputHeight);
        var outputImageDimensions = new SizeI(inputWidth, inputHeight);
        var surfaceProperties = new SKImageInfo(outputImageDimensions.Width, outputImageDimensions.Height, SKColorType.Rgba8888);
        using var surface = SKSurface.Create(surfaceProperties);

        // draw the original image onto the new surface
        var sourceRect = new SKRect(0, 0, inputImageDimensions.Width, inputImageDimensions.Height);
        var destRect = new SKRect(0, 0, surfaceProperties.Width, surfaceProperties.Height);
        var ratioH = (float)inputHeight / inputWidth;
        var ratioW = (float)inputWidth / inputHeight;
        // Cleared to white so any area the rotated image leaves uncovered, such as corners at
        // non-right angles, stays opaque white.
        surface.Canvas.Clear(SKColors.White);
        surface.Canvas.RotateDegrees((float)angleClockwise.Degrees, destRect.MidX, destRect.MidY);
        if (angleClockwise.IsTransposed)
        {
            // Rotation is about the centre and destRect has the swapped size; in the 400x200
            // example the scale (2, 0.5) stretches the 200x400 rectangle back to 400x200 in the
            // rotated frame, so after rotation it fills the surface exactly.
            surface.Canvas.Scale(ratioH, ratioW, destRect.MidX, destRect.MidY);
        }

        using (var paint = new SKPaint())
        {
            paint.FilterQuality = SKFilterQuality.High;
            surface.Canvas.DrawImage(inputImage, sourceRect, destRect, paint);
        }

        // export as same format
        var ext = System.IO.Path.GetExtension(Path);
        var tempPath = FileManager.GetFirstAvailableFilePath(System.IO.Path.ChangeExtension(Path, ".stamping" + ext));

        using (var final = surface.Snapshot())
        using (var encoded = final.Encode(GetSKEncodedImageFormat(), 100) ?? EncodeBmp(final))
        using (var stream = new FileStream(tempPath, FileMode.CreateNew))
        {
            encoded.SaveTo(stream);
        }

        await MediaContext.UnloadMedia(Path);
        await FileManager.ReplaceWithRetries(tempPath, Path);
    }

    private SKEncodedImageFormat GetSKEncodedImageFormat()
    {
        var ext = System.IO.Path.GetExtension(Path)?.ToLowerInvariant();
        // Matching is case-insensitive, and any other or missing extension throws.
        if (ext == ".png") return SKEncodedImageFormat.Png;
        if (ext == ".jpg" || ext == ".jpeg") return SKEncodedImageFormat.Jpeg;
        if (ext == ".bmp") return SKEncodedImageFormat.Bmp;
        throw new InvalidOperationException("Image format not supported by this API.");
    }

    /// <summary>Writes a 32-bit top-down BMP, the one format of <see cref="GetSKEncodedImageFormat"/> that Skia cannot encode.</summary>
    private static SKData EncodeBmp(SKImage image)
    {
        using var bitmap = new SKBitmap(new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
        // Pixels are read as unpremultiplied BGRA, the byte order a 32-bit BMP stores.
        image.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes, 0, 0);
        var pixels = bitmap.Bytes;

        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            // File size, the two reserved shorts as one zero int, pixel offset 54 (14-byte file
            // header plus 40-byte info header), info header size 40, width, and a negative height
            // marking top-down rows.
            foreach (var value in new[] { 54 + pixels.Length, 0, 54, 40, image.Width, -image.Height })
                writer.Write(value);
            writer.Write((short)1);
            // One colour plane at 32 bits per pixel.
            writer.Write((short)32);
            // No compression, the pixel data size, then zero resolutions and palette counts.
            foreach (var value in new[] { 0, pixels.Length, 0, 0, 0, 0 })
                writer.Write(value);
            writer.Write(pixels);
        }
        // The buffer is copied, so the returned data does not depend on the stream disposed on
        // return.
        return SKData.CreateCopy(stream.ToArray());
    }
    #endregion

}
