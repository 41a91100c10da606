/*
 * Checks how drawing trees reach Skia pixels: whole-canvas rendering through SkiaRenderer, direct
 * SKCanvas drawing with and without ForceAll, clipping to invalidated regions, merging of
 * same-colour blended fills, transitive overlap search and default font registration. The Drawing
 * helper builds every tree from shapes with an optional solid fill and stroke, and Encode reads
 * the renderer's target back as a bitmap. Each test builds its own tree and bitmap and asserts
 * sampled pixel colours. The font test depends on state that SkiaFontManager holds statically.
 */
using OblaRo;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.Graphics;
using OblaRo.IO;
using OblaRo.Spatial;
using SkiaSharp;
using Xunit;
using BlendMode = OblaRo.Drawing.BlendMode;
using Color = OblaRo.Drawing.Color;
using Rectangle = OblaRo.Drawing.Rectangle;

namespace OblaRo.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Colour arguments are alpha first, then red, green and blue, so this is opaque pure red.
        /// </summary>
        private static readonly Color Red = new(255, 255, 0, 0);
        private static readonly Color Blue = new(255, 0, 0, 255);

        /// <summary>
        /// A null fill or stroke leaves that part of the FilledStyle null, so Drawing(shape) alone
        /// gives a drawing with neither; strokeWidth only matters when a stroke colour is given.
        /// </summary>
        private static CanvasDrawing Drawing(Shape shape, Color? fill = null, Color? stroke = null, float strokeWidth = 2)
        {
            return new CanvasDrawing
            {
                Shape = shape,
                Style = new FilledStyle
                {
                    Fill = fill is { } f ? new SolidColorBrush { Color = f } : null,
                    Stroke = stroke is { } s ? new Stroke { Thickness = strokeWidth, Brush = new SolidColorBrush { Color = s } } : null
                }
            };
        }

        /// <summary>
        /// Round-trips the target through an encoded image so assertions read the pixels a saved
        /// file would hold; the caller owns and disposes the returned bitmap.
        /// </summary>
        private static SKBitmap Encode(SkiaRenderer renderer)
        {
            var png = new MemoryStream();
            renderer.Target.EncodeAsImage(png);
            return SKBitmap.Decode(png.ToArray());
        }

        [Fact]
        public void SkiaRendererFillsEachDrawingUnderItsTransformAndSkipsValidRenders()
        {
            var renderer = new SkiaRenderer();
            // Before the first Render the target has no image yet, and encoding it is expected to
            // throw.
            Assert.Throws<InvalidOperationException>(() => renderer.Target.EncodeAsImage(new MemoryStream()));

            var canvas = new Canvas(new CanvasContext { Resolution = new SizeI(40, 30) });
            var parent = Drawing(new Rectangle(new Extent(0, 0, 10, 10)));
            // The child's offset is relative to the parent, so it lands at 5+20, 5+10 = (25, 15)
            // and covers 25..29 by 15..19 on the 40 by 30 target.
            parent.Transforms.ToParent = new Matrix(1, 0, 0, 1, 5, 5);
            var child = Drawing(new Rectangle(new Extent(0, 0, 4, 4)));
            child.Transforms.ToParent = new Matrix(1, 0, 0, 1, 20, 10);
            parent.Children.Add(child);
            canvas.Children.Add(parent);

            renderer.Render(canvas);
            using (var image = Encode(renderer))
            {
                Assert.Equal((40, 30), (image.Width, image.Height));
                // Expected layout is a black background with white wherever a drawing lies: (2,2)
                // is outside the parent, (6,6) inside it, (20,20) between both rectangles and
                // (27,17) inside the child.
                Assert.Equal(SKColors.Black, image.GetPixel(2, 2));
                Assert.Equal(SKColors.White, image.GetPixel(6, 6));
                Assert.Equal(SKColors.Black, image.GetPixel(20, 20));
                Assert.Equal(SKColors.White, image.GetPixel(27, 17));
            }

            // The target is painted red directly and the unchanged canvas is rendered again; the
            // red must remain, so an unchanged canvas is not repainted.
            renderer.Target.Canvas.Clear(SKColors.Red);
            renderer.Render(canvas);
            using (var image = Encode(renderer))
            {
                Assert.Equal(SKColors.Red, image.GetPixel(6, 6));
            }

            // Shrinking the parent to 2 by 2 makes the next Render repaint: (6,6) is still inside
            // 5..7, while (9,9) now shows the black background rather than the red left from
            // before.
            parent.Shape = new Rectangle(new Extent(0, 0, 2, 2));
            renderer.Render(canvas);
            using (var image = Encode(renderer))
            {
                Assert.Equal(SKColors.White, image.GetPixel(6, 6));
                Assert.Equal(SKColors.Black, image.GetPixel(9, 9));
            }
        }

        [Fact]
        public void DrawPaintsShapesTextAndChildrenByZOrder()
        {
            // Root is white over 0..100; back (red, ZIndex 2) and front (blue ellipse, ZIndex 1)
            // overlap around (35,35), where the higher ZIndex is expected on top.
            var root = Drawing(new Rectangle(new Extent(0, 0, 100, 100)), Colors.White);
            var back = Drawing(new Rectangle(new Extent(10, 10, 30, 30)), Red);
            back.ZIndex = 2;
            var front = Drawing(new Ellipse(new Extent(20, 20, 30, 30)), Blue);
            front.ZIndex = 1;
            // Blue rounded rectangle with a red stroke 4 wide, which reaches about two pixels
            // either side of the x = 60 edge sampled at (61,25).
            var framed = Drawing(new Rectangle(new Extent(60, 10, 30, 30)) { CornerRadius = 4 }, Blue, Red, 4);
            var hidden = Drawing(new Polygon(new[] { new Point(60, 60), new Point(90, 60), new Point(90, 90) }), Red);
            // This triangle covers (85,80), which must stay white because the drawing is
            // invisible.
            hidden.IsVisible = false;
            var text = new TextDrawing { Text = "Hi", Shape = new Rectangle(new Extent(10, 70, 40, 20)) };
            text.Style.Format.FontSize = 30;
            text.Style.Format.IsUnderlined = true;
            text.Style.Fill = new SolidColorBrush { Color = Colors.Black };
            foreach (var child in new[] { back, front, framed, hidden, text,
                Drawing(new Line { Tail = new Point(0, 95), Head = new Point(100, 95) }, null, Blue),
                Drawing(new Arrow { Tail = new Point(95, 0), Head = new Point(95, 50) }, Blue, Blue),
                Drawing(new Polyline(new[] { new Point(50, 50), new Point(55, 55) }), null, Blue) })
            {
                root.Children.Add(child);
            }

            // Draws the whole tree onto a fresh 100 by 100 bitmap; Draw must report true, and the
            // caller disposes the bitmap.
            SKBitmap Render(bool forceAll)
            {
                var bitmap = new SKBitmap(100, 100);
                using var skCanvas = new SKCanvas(bitmap);
                Assert.True(skCanvas.Draw(root, new SkiaDrawingParameters { ForceAll = forceAll }));
                return bitmap;
            }

            // Without ForceAll, (15,15) inside the red back rectangle is expected white, so only
            // the root's fill shows.
            using var onlyRoot = Render(false);
            Assert.Equal(SKColors.White, onlyRoot.GetPixel(15, 15));

            using var all = Render(true);
            Assert.Equal(SKColors.Red, all.GetPixel(15, 15));
            // (35,35) is inside both back and the ellipse and must be red; (44,38) is inside the
            // ellipse (offsets 9 and 3 from its centre at 35,35, radius 15) but right of back's
            // edge at 40, so it shows blue.
            Assert.Equal(SKColors.Red, all.GetPixel(35, 35));
            Assert.Equal(SKColors.Blue, all.GetPixel(44, 38));
            Assert.Equal(SKColors.Blue, all.GetPixel(75, 25));
            Assert.Equal(SKColors.Red, all.GetPixel(61, 25));
            Assert.Equal(SKColors.White, all.GetPixel(85, 80));
            // (50,95) sits on the horizontal blue line and (95,48) near the arrow's head at
            // (95,50).
            Assert.Equal(SKColors.Blue, all.GetPixel(50, 95));
            Assert.Equal(SKColors.Blue, all.GetPixel(95, 48));
            // Rather than one exact pixel, scans columns 10..39 and rows 70..99 for any pixel
            // whose red channel is under 80.
            Assert.Contains(Enumerable.Range(10, 30).SelectMany(x => Enumerable.Range(70, 30).Select(y => all.GetPixel(x, y))), c => c.Red < 80);
        }

        [Fact]
        public void DrawingWithATextCanvasGoesThroughTheRenderedTextCache()
        {
            // The text box spans rows 20..59 of the 100 by 60 canvas, and the canvas itself is
            // passed to Draw as the root.
            var canvas = new Canvas(new CanvasContext { Resolution = new SizeI(100, 60) });
            var text = new TextDrawing { Text = "WWW", Shape = new Rectangle(new Extent(0, 20, 100, 40)) };
            text.Style.Format.FontSize = 30;
            text.Style.Fill = new SolidColorBrush { Color = Red };
            canvas.Children.Add(text);

            using var bitmap = new SKBitmap(100, 60);
            using var skCanvas = new SKCanvas(bitmap);
            skCanvas.Clear(SKColors.White);
            skCanvas.Draw(canvas, new SkiaDrawingParameters { ForceAll = true });

            var pixels = Enumerable.Range(0, 100).SelectMany(x => Enumerable.Range(0, 60).Select(y => (y, c: bitmap.GetPixel(x, y)))).ToList();
            // Some strongly red pixel must appear at or below row 20, and nothing above row 20 may
            // differ from the white clear colour.
            Assert.Contains(pixels, p => p.y >= 20 && p.c.Red > 200 && p.c.Green < 80);
            Assert.DoesNotContain(pixels, p => p.y < 20 && p.c != SKColors.White);
        }

        [Fact]
        public void InvalidatedRegionsClipAndSkipDrawings()
        {
            var root = Drawing(new Rectangle(new Extent(0, 0, 100, 100)), Colors.White);
            root.Children.Add(Drawing(new Rectangle(new Extent(0, 0, 100, 50)), Red));
            root.Children.Add(Drawing(new Rectangle(new Extent(0, 60, 100, 40)), Blue));
            // Two dirty squares, 0..20 and 30..50 on both axes; everything outside them must keep
            // the green clear colour.
            var regions = new ExtentCollection();
            regions.Add(new Extent(0, 0, 20, 20));
            regions.Add(new Extent(30, 30, 20, 20));

            using var bitmap = new SKBitmap(100, 100);
            using var skCanvas = new SKCanvas(bitmap);
            skCanvas.Clear(SKColors.Green);
            skCanvas.DrawUntransformed(root, regions);

            // (25,5) lies between the regions and (40,70) below the second one, so both stay green
            // even though the red and blue children cover them; (10,10) is inside the first region
            // and shows the root's white, not the red child.
            Assert.Equal(SKColors.Green, bitmap.GetPixel(25, 5));
            Assert.Equal(SKColors.Green, bitmap.GetPixel(40, 70));
            Assert.Equal(SKColors.White, bitmap.GetPixel(10, 10));
        }

        [Fact]
        public void BlendedDrawingsOfOneColourAreMergedSoOverlapsDoNotDarkenTwice()
        {
            var root = Drawing(new Rectangle(new Extent(0, 0, 60, 20)), Colors.White);
            // Two half-opaque multiply rectangles of cyan, at columns 0..39 and 20..59,
            // overlapping in columns 20..39.
            foreach (var left in new[] { 0f, 20f })
            {
                var highlight = Drawing(new Rectangle(new Extent(left, 0, 40, 20)), new Color(255, 0, 255, 255));
                highlight.Style.BlendMode = BlendMode.Multiply;
                highlight.Style.Opacity = 0.5f;
                root.Children.Add(highlight);
            }

            using var bitmap = new SKBitmap(60, 20);
            using var skCanvas = new SKCanvas(bitmap);
            skCanvas.Clear(SKColors.White);
            skCanvas.Draw(root, new SkiaDrawingParameters { ForceAll = true });

            // (10,10) is covered once and (30,10) twice; equal colours mean the overlap is not
            // multiplied a second time.
            Assert.NotEqual(SKColors.White, bitmap.GetPixel(10, 10));
            Assert.Equal(bitmap.GetPixel(10, 10), bitmap.GetPixel(30, 10));
        }

        [Fact]
        public void WhereOverlappingFollowsOverlapsTransitively()
        {
            // a and b overlap; c overlaps b but not a; touching only shares the x = 10 edge with
            // a; far meets nothing.
            CanvasDrawing At(float x, float y, float size) => Drawing(new Rectangle(new Extent(x, y, size, size)));
            var a = At(0, 0, 10);
            var b = At(5, 5, 10);
            var c = At(14, 14, 5);
            var far = At(50, 50, 5);
            var touching = At(10, 0, 3);
            var all = new[] { a, b, c, far, touching };

            // Sorting by position in all leaves only membership asserted: c is reached through b,
            // while an edge contact does not count as overlap.
            Assert.Equal(new[] { a, b, c }, all.WhereOverlapping(a).OrderBy(d => Array.IndexOf(all, d)));
            // A zero-sized extent matches nothing, even at a's corner, and an empty source gives
            // an empty result.
            Assert.Empty(all.WhereOverlapping(new Extent(0, 0, 0, 0)));
            Assert.Empty(Array.Empty<CanvasDrawing>().WhereOverlapping(a));
        }

        [Fact]
        public void FontManagerRegistersTheShippedFacesOnce()
        {
            var paths = new Paths();
            // Registering twice must keep the same typeface instance.
            SkiaFontManager.RegisterDefaultFonts(paths);
            var regular = SkiaFontManager.SourceSansPro;
            SkiaFontManager.RegisterDefaultFonts(paths);
            Assert.Same(regular, SkiaFontManager.SourceSansPro);

            var bold = SkiaFontManager.GetTypeface("Source Sans Pro", TextWeight.Bold);
            Assert.Equal("Source Sans Pro", bold.FamilyName);
            Assert.True(bold.IsBold);
            var narrowItalic = SkiaFontManager.GetTypeface("Arial Narrow", TextWeight.Normal, true);
            Assert.Same(SkiaFontManager.ArialNarrowItalic, narrowItalic);
            Assert.True(narrowItalic.IsItalic);
            // Arial Narrow has its own italic face; a Light request returns the regular
            // ArialNarrow instance, and an unregistered family must not resolve to Source Sans
            // Pro.
            Assert.Same(SkiaFontManager.ArialNarrow, SkiaFontManager.GetTypeface("Arial Narrow", TextWeight.Light));
            Assert.NotEqual("Source Sans Pro", SkiaFontManager.GetTypeface("DejaVu Sans").FamilyName);
        }
    }
}
