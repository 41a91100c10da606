/*
 * Loads a media source into Skia images, keeps them in a list, and hands out the newest one for
 * saving, editing and drawing. Opening runs LoadImage as a task. LoadImage skips the work when the
 * last loaded image is already tall enough; otherwise it decodes the source stream, shrinks it
 * toward the desired vertical resolution and appends it. Save, Edit and Data each first take a
 * reference through TryHoldReferenceIfAny and throw ReferenceRequiredException without one; they
 * start releasing that reference without awaiting it. The image list is shared by all of these and
 * is only touched inside Lock; closing disposes each entry and empties the list.
 */
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Settings;
using OblaRo.Spatial;
using OblaRo.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    [ServiceRegistration(ServiceInstanceScope.Private, typeof(ISkiaImageMedia), typeof(IImageMedia))]
    public class SkiaImageMedia : ImageMedia, ISkiaImageMedia
    {
        public SkiaImageMedia(IImageParameters parameters, IMediaContext mediaContext)
            : base(parameters, mediaContext)
        {
        }

        public IImageMedia Clone(Extent source)
        {
            var width = source.Width.ToInt32();
            var height = source.Height.ToInt32();

            width.IsGreaterThanAndNotEquivalent(0);
            height.IsGreaterThanAndNotEquivalent(0);

            throw new NotSupportedException();
        }
        /// <summary>
        /// Encodes the newest image and writes the encoded bytes to the destination, which is
        /// written to but neither rewound nor closed here.
        /// </summary>
        public override void Save(Stream destination)
        {
            if (!TryHoldReferenceIfAny(out var reference))
                throw new ReferenceRequiredException();

            try
            {
                var image = Data?.Image;
                image.IsNotNull();

                using (var encoded = image.Encode())
                    encoded.SaveTo(destination);
            }
            finally
            {
                reference.DisposeAsync().HandleFaulted();
            }
        }

        /// <summary>
        /// Runs the callback against a SkiaImageContext built from the newest image while Lock() is
        /// held, the same guard LoadImage and CloseInternal take around the image list. The context
        /// works on its own copy of the pixels, so the stored image is not touched by the callback,
        /// and the context is disposed as soon as the callback returns.
        /// </summary>
        public override void Edit(Action<IImageContext> edit)
        {
            if (!TryHoldReferenceIfAny(out var reference))
                throw new ReferenceRequiredException();

            try
            {
                using (Lock())
                {
                    var image = Data?.Image;
                    image.IsNotNull();

                    using (var context = new SkiaImageContext(image))
                    {
                        edit(context);
                    }
                }
            }
            finally
            {
                reference.DisposeAsync().HandleFaulted();
            }
        }
        protected override Task OpenInternal(IExecutionStatus status)
        {
            return TaskHelper.InvokeAndReturnAsTask(LoadImage, status);
        }
        /// <summary>
        /// Reuses the last image when its height already reaches DesiredVerticalResolution; a
        /// shorter one leads to a fresh decode, whose result is appended so that Data returns it
        /// from then on.
        /// </summary>
        private void LoadImage(IExecutionStatus status)
        {
            SKImage image;
            using (Lock())
            {
                image = _images.LastOrDefault()?.Image;
            }

            var verticalResolution = DesiredVerticalResolution;

            if (image != null && image.Height >= DesiredVerticalResolution)
                return;

            // A stream is only requested when the path names a file; otherwise it stays null and
            // reaches the check below.
            Stream stream = null;

            var source = Parameters.Source;
            var pathString = source.Path;

            if (MediaContext.FileManager.IsFile(pathString))
            {
                stream = source.GetImage(Parameters, verticalResolution, status.CancellationToken);
            }

            stream.IsNotNull();
            using (stream)
            {
                try
                {
                    Debug.WriteLine($"{DateTime.Now.TimeOfDay} - Creating image from input stream '{pathString}'");
                    image = SKImage.FromEncodedData(stream);
                    // A null result from FromEncodedData is raised here so that it, like any other
                    // decode error, leaves as a MediaException carrying the cause.
                    if (image is null)
                        throw new Exception("SKImage.FromEncodedData(Stream) returned null.");
                }
                catch (Exception ex)
                {
                    Debug.Write($"Failed to decode image stream. Error: {ex.Message}");
                    throw new MediaException("Failed to decode image stream.", ex);
                }

                {
                    // The output size stays the decoded size unless the image is more than 360
                    // pixels taller than the requested resolution. Example: requesting 1080 with a
                    // 4000x3000 image gives 3000 > 1440, so the target is height 1080 and width
                    // 1080 × 4/3 = 1440, snapped by GetNearestMediaResolution. A 1300-pixel-tall
                    // image is kept as it is.
                    var streamWidth = image.Width;
                    var streamHeight = image.Height;
                    var outSize = new SizeI(streamWidth, streamHeight);

                    // determine output size 

                    if (streamHeight > verticalResolution + 360)
                    {
                        var height = verticalResolution;
                        var width = (height * outSize.Aspect.Ratio).ToInt32();
                        outSize = MediaContext.GetNearestMediaResolution(new SizeI(width, height));
                    }

                    // Only shrinks: a resize happens when the decoded height exceeds the target,
                    // and the decoded image is disposed once the resized copy replaces it.
                    if (streamHeight > outSize.Height)
                    {
                        var newImage = image.Resize(outSize);
                        image.Dispose();
                        image = newImage;
                        streamWidth = image.Width;
                        streamHeight = image.Height;
                    }

                    Debug.Print("Edit Image " + status.ExecutionTime);

                    // The new entry takes ownership of the image; CloseInternal disposes it.
                    using (Lock())
                    {
                        _images.Add(new SkiaImageData(image));
                    }

                    Debug.Print("Decode Image " + status.ExecutionTime);

                    streamWidth.IsGreaterThanAndNotEquivalent(0);
                    streamHeight.IsGreaterThanAndNotEquivalent(0);

                    // Resolution reports the size actually stored, after any resize.
                    Resolution = new SizeI(streamWidth, streamHeight);
                }
            }

            image.IsNotNull();

            image.Width.IsBetween(1, int.MaxValue, "bmpWidth");
            image.Height.IsBetween(1, int.MaxValue, "bmpHeight");
        }
        protected override Task CloseInternal()
        {
            using (Lock())
            {
                foreach (var image in _images)
                    image.Dispose();

                _images.Clear();
            }

            return Task.CompletedTask;
        }

        private readonly List<ISkiaImageData> _images = new List<ISkiaImageData>();
        /// <summary>
        /// Returns the most recently added entry itself, not a copy, so the caller's object is
        /// disposed when the media closes.
        /// </summary>
        public ISkiaImageData Data
        {
            get
            {
                if (!TryHoldReferenceIfAny(out var reference))
                    throw new ReferenceRequiredException();

                try
                {
                    using (Lock(true))
                    {
                        var image = _images.LastOrDefault();
                        image.IsNotNull();
                        return image;
                    }
                }
                finally
                {
                    reference.DisposeAsync().HandleFaulted();
                }
            }
        }

        /// <summary>
        /// Editing surface holding a new raster image of the source's size. The source's pixels are
        /// copied into it through a pixmap over that image's memory, and reads go through that
        /// pixmap.
        /// </summary>
        private class SkiaImageContext : SkiaImageData, IImageContext
        {
            public SkiaImageContext(SKImage image)
                : base(SKImage.Create(new SKImageInfo(image.Width, image.Height)))
            {
                Width.IsBetween(1, int.MaxValue, nameof(Width));
                Height.IsBetween(1, int.MaxValue, nameof(Height));

                // Width × height, e.g. 640 × 480 = 307200, the length SetAllPixels checks its
                // array against.
                PixelCount = Width * Height;
                Pixmap = Image.PeekPixels();

                image.ReadPixels(Pixmap);
            }

            public Drawing.Color GetPixel(int index)
            {
                using (Lock())
                {
                    throw new NotSupportedException();
                }
            }
            /// <summary>
            /// Reads one pixel from the pixmap and passes its channels to Drawing.Color as alpha,
            /// red, green, blue.
            /// </summary>
            public Drawing.Color GetPixel(int x, int y)
            {
                using (Lock())
                {
                    var pixel = Pixmap.GetPixelColor(x, y);
                    return new Drawing.Color(pixel.Alpha, pixel.Red, pixel.Green, pixel.Blue);
                }
            }
            public Drawing.Color[] GetAllPixels()
            {
                using (Lock())
                {
                    throw new NotSupportedException();
                }
            }
            public void SetPixel(int index, Drawing.Color color)
            {
                using (Lock())
                {
                    throw new NotSupportedException();
                }
            }
            public void SetAllPixels(Drawing.Color color)
            {
                using (Lock())
                {
                    throw new NotSupportedException();
                }
            }
            public void SetAllPixels(Drawing.Color[] colors)
            {
                colors.Length.AreEqual(PixelCount, "pixel count");
                using (Lock())
                {
                    throw new NotSupportedException();
                }
            }

            public SKPixmap Pixmap { get; }
            public int PixelCount { get; }

            /// <summary>
            /// Disposes the pixmap after the base class has released the image whose memory it
            /// points into.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                    Pixmap?.Dispose();
            }
        }
        /// <summary>
        /// Owns one decoded image and its size; width and height are read once at construction, and
        /// the image is disposed with the entry.
        /// </summary>
        private class SkiaImageData : DisposableObject, ISkiaImageData
        {
            public SkiaImageData(SKImage image)
            {
                Width = image.Width;
                Height = image.Height;

                Width.IsBetween(1, int.MaxValue, nameof(Width));
                Height.IsBetween(1, int.MaxValue, nameof(Height));

                Image = image;
            }

            public int Width { get; }
            public int Height { get; }
            public SKImage Image { get; }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                    Image?.Dispose();
            }
        }
    }
}
