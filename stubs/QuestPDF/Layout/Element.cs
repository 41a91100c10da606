// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout
{
    internal enum PlanKind
    {
        Wrap,
        Partial,
        Full
    }

    internal readonly record struct Plan(PlanKind Kind, float Width, float Height)
    {
        public static readonly Plan Wrap = new(PlanKind.Wrap, 0, 0);

        public bool Fits => Kind != PlanKind.Wrap;

        public static Plan Full(float width, float height) => new(PlanKind.Full, width, height);
    }

    internal sealed class RenderState
    {
        public SKCanvas Canvas = null!;
        public bool Painting;
        public bool Force;
        public int PageNumber;
        public int TotalPages;
        public float ContentHeight;
    }

    internal abstract class Element
    {
        public const float Tolerance = 0.01f;
        public const float Unbounded = 1e6f;

        [ThreadStatic]
        private static RenderState? currentState;

        public static RenderState State
        {
            get => currentState ??= new RenderState();
            set => currentState = value;
        }

        protected static SKCanvas Canvas => State.Canvas;

        protected virtual IEnumerable<Element> Children => [];

        public abstract Plan Measure(Size available);

        public abstract bool Draw(Size available);

        public virtual void Inherit(TextStyle style)
        {
            foreach (var child in Children)
                child.Inherit(style);
        }

        public virtual void Reset()
        {
            foreach (var child in Children)
                child.Reset();
        }

        public static bool DrawAt(Element element, float x, float y, Size size, bool clip = false)
        {
            var saved = Canvas.Save();
            Canvas.Translate(x, y);
            if (clip)
                Canvas.ClipRect(new SKRect(0, 0, size.Width, size.Height));
            var finished = element.Draw(size);
            Canvas.RestoreToCount(saved);
            return finished;
        }

        public static void Fill(SKRect rectangle, string? color)
        {
            if (color == null)
                return;
            using var paint = new SKPaint { Color = ParseColor(color), IsAntialias = true };
            Canvas.DrawRect(rectangle, paint);
        }

        /// <summary>
        /// A color string that SkiaSharp cannot parse is drawn black here. QuestPDF rejects an
        /// invalid color string with an exception instead.
        /// </summary>
        public static SKColor ParseColor(string? hex) =>
            SKColor.TryParse(hex?.Trim() ?? "", out var color) ? color : SKColors.Black;
    }

    internal class Container : Element, IContainer
    {
        public Element? Child;

        protected override IEnumerable<Element> Children => Child == null ? [] : [Child];

        public override Plan Measure(Size available) => Child?.Measure(available) ?? Plan.Full(0, 0);

        public override bool Draw(Size available) => Child?.Draw(available) ?? true;

        public T Set<T>(T element) where T : Element
        {
            Child = element;
            return element;
        }
    }
}
