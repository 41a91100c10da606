// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout
{
    internal sealed class ImageElement(string path) : Element
    {
        private readonly SKImage image = SKImage.FromEncodedData(path)
            ?? throw new ArgumentException($"Cannot read the image '{path}'.", nameof(path));

        public override Plan Measure(Size available)
        {
            var scale = Math.Max(0, Math.Min(available.Width / image.Width, available.Height / image.Height));
            return Plan.Full(image.Width * scale, image.Height * scale);
        }

        public override bool Draw(Size available)
        {
            var plan = Measure(available);
            using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
            Canvas.DrawImage(image, new SKRect(0, 0, plan.Width, plan.Height), paint);
            return true;
        }
    }

    internal sealed class CanvasElement(DrawOnCanvas draw) : Element
    {
        public override Plan Measure(Size available) => Plan.Full(available.Width, available.Height);

        public override bool Draw(Size available)
        {
            if (!State.Painting)
                return true;
            var saved = Canvas.Save();
            draw(Canvas, available);
            Canvas.RestoreToCount(saved);
            return true;
        }
    }

    /// <summary>
    /// Only ever paints a vertical bar of the given thickness down the full available height,
    /// whereas QuestPDF offers both horizontal and vertical lines.
    /// </summary>
    internal sealed class LineElement(float thickness) : Element
    {
        public string Color = "#000000";

        public override Plan Measure(Size available) =>
            thickness > available.Width + Tolerance ? Plan.Wrap : Plan.Full(thickness, 0);

        public override bool Draw(Size available)
        {
            Fill(new SKRect(0, 0, thickness, available.Height), Color);
            return true;
        }
    }
}
