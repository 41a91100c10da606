// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout
{
    internal sealed class Padded : Container
    {
        public float Left, Top, Right, Bottom;

        private Size Inner(Size available) =>
            new(available.Width - Left - Right, available.Height - Top - Bottom);

        public override Plan Measure(Size available)
        {
            var inner = Inner(available);
            if (inner.Width < -Tolerance || inner.Height < -Tolerance)
                return Plan.Wrap;
            var plan = base.Measure(new Size(Math.Max(0, inner.Width), Math.Max(0, inner.Height)));
            return plan.Fits
                ? plan with { Width = Math.Max(0, plan.Width + Left + Right), Height = Math.Max(0, plan.Height + Top + Bottom) }
                : plan;
        }

        public override bool Draw(Size available)
        {
            var inner = Inner(available);
            return Child == null || DrawAt(Child, Left, Top, new Size(Math.Max(0, inner.Width), Math.Max(0, inner.Height)));
        }
    }

    internal sealed class Bordered : Container
    {
        public float Left, Top, Right, Bottom;
        public string Color = "#000000";

        public override bool Draw(Size available)
        {
            var finished = base.Draw(available);
            float width = available.Width, height = available.Height;
            if (Top > 0)
                Fill(new SKRect(-Left / 2, -Top / 2, width + Right / 2, Top / 2), Color);
            if (Bottom > 0)
                Fill(new SKRect(-Left / 2, height - Bottom / 2, width + Right / 2, height + Bottom / 2), Color);
            if (Left > 0)
                Fill(new SKRect(-Left / 2, -Top / 2, Left / 2, height + Bottom / 2), Color);
            if (Right > 0)
                Fill(new SKRect(width - Right / 2, -Top / 2, width + Right / 2, height + Bottom / 2), Color);
            return finished;
        }
    }

    internal sealed class Filled : Container
    {
        public string? Color;

        public override bool Draw(Size available)
        {
            Fill(new SKRect(0, 0, available.Width, available.Height), Color);
            return base.Draw(available);
        }
    }

    internal sealed class Aligned : Container
    {
        public float? Horizontal, Vertical;

        public override bool Draw(Size available)
        {
            var plan = base.Measure(available);
            if (Child == null || !plan.Fits)
                return base.Draw(available);
            var width = Horizontal == null ? available.Width : Math.Min(plan.Width, available.Width);
            var height = Vertical == null ? available.Height : Math.Min(plan.Height, available.Height);
            var x = (available.Width - width) * (Horizontal ?? 0);
            var y = (available.Height - height) * (Vertical ?? 0);
            return DrawAt(Child, x, y, new Size(width, height));
        }
    }

    internal sealed class Constrained : Container
    {
        public float? Width, Height, MaxHeight;
        public bool ExtendWidth, ExtendHeight;

        private Size Inner(Size available) =>
            new(Width ?? available.Width, Math.Min(Height ?? available.Height, MaxHeight ?? float.MaxValue));

        public override Plan Measure(Size available)
        {
            if (Width > available.Width + Tolerance || Height > available.Height + Tolerance)
                return Plan.Wrap;
            var inner = Inner(available);
            var plan = base.Measure(inner);
            if (!plan.Fits)
                return plan;
            return plan with
            {
                Width = Width ?? (ExtendWidth ? inner.Width : plan.Width),
                Height = Height ?? (ExtendHeight ? inner.Height : plan.Height)
            };
        }

        public override bool Draw(Size available) => base.Draw(Inner(available));
    }

    internal sealed class Scaled : Container
    {
        private const float SmallestArea = 0.5f;
        private Size lastSize;
        private float lastScale = -1;

        private bool FitsAt(Size available, float scale) =>
            base.Measure(new Size(available.Width / scale, available.Height / scale)).Kind == PlanKind.Full;

        private float FindScale(Size available)
        {
            if (lastScale >= 0 && lastSize.Width == available.Width && lastSize.Height == available.Height)
                return lastScale;
            lastSize = available;
            if (available.Width < SmallestArea || available.Height < SmallestArea)
                return lastScale = 0;
            if (FitsAt(available, 1))
                return lastScale = 1;
            float low = 0, high = 1;
            for (var step = 0; step < 12; step++)
            {
                var middle = (low + high) / 2;
                if (FitsAt(available, middle))
                    low = middle;
                else
                    high = middle;
            }
            return lastScale = low;
        }

        public override Plan Measure(Size available)
        {
            var scale = FindScale(available);
            if (scale <= 0)
                return Plan.Wrap;
            var plan = base.Measure(new Size(available.Width / scale, available.Height / scale));
            return Plan.Full(plan.Width * scale, plan.Height * scale);
        }

        public override bool Draw(Size available)
        {
            var scale = FindScale(available);
            if (scale <= 0 || scale >= 1)
            {
                base.Draw(available);
                return true;
            }
            var saved = Canvas.Save();
            Canvas.Scale(scale);
            base.Draw(new Size(available.Width / scale, available.Height / scale));
            Canvas.RestoreToCount(saved);
            return true;
        }
    }

    internal sealed class EntireOnly : Container
    {
        public override Plan Measure(Size available)
        {
            var plan = base.Measure(available);
            return plan.Kind == PlanKind.Partial ? Plan.Wrap : plan;
        }
    }

    internal sealed class OnceOnly : Container
    {
        private bool shown;

        public override Plan Measure(Size available) => shown ? Plan.Full(0, 0) : base.Measure(available);

        public override bool Draw(Size available) => shown || (shown = base.Draw(available));

        public override void Reset()
        {
            base.Reset();
            shown = false;
        }
    }

    internal sealed class Styled(Func<TextStyle, TextStyle> handler) : Container
    {
        public override void Inherit(TextStyle style) => base.Inherit(style.Over(handler(style)));
    }
}
