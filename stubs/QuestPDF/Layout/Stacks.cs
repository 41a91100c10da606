// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout
{
    internal sealed class ColumnElement : Element
    {
        public readonly List<Container> Items = new();
        public float Spacing;
        private int nextItem;

        protected override IEnumerable<Element> Children => Items;

        public override void Reset()
        {
            base.Reset();
            nextItem = 0;
        }

        public override Plan Measure(Size available) => Walk(available, false);

        public override bool Draw(Size available)
        {
            Walk(available, true);
            return nextItem >= Items.Count;
        }

        private Plan Walk(Size available, bool draw)
        {
            float y = 0, width = 0;
            var first = nextItem;
            for (var index = first; index < Items.Count; index++)
            {
                var gap = index == first ? 0 : Spacing;
                var left = available.Height - y - gap;
                var plan = left > Tolerance ? Items[index].Measure(new Size(available.Width, left)) : Plan.Wrap;
                if (!plan.Fits && index == first && draw && State.Force)
                {
                    var forcedFinished = DrawAt(Items[index], 0, 0, new Size(available.Width, Math.Max(0, available.Height)), true);
                    State.Force = false;
                    if (forcedFinished)
                        nextItem = index + 1;
                    return new Plan(PlanKind.Partial, available.Width, available.Height);
                }
                if (!plan.Fits)
                    return index == first ? Plan.Wrap : new Plan(PlanKind.Partial, width, y);

                var full = plan.Kind == PlanKind.Full;
                if (draw)
                {
                    full = DrawAt(Items[index], 0, y + gap, new Size(available.Width, full ? plan.Height : left));
                    if (full)
                        nextItem = index + 1;
                }
                width = Math.Max(width, plan.Width);
                y += gap + plan.Height;
                if (!full)
                    return new Plan(PlanKind.Partial, width, y);
            }
            return Plan.Full(width, y);
        }
    }

    internal enum RowItemKind
    {
        Constant,
        Relative,
        Auto
    }

    internal sealed class RowElement : Element
    {
        public readonly List<(RowItemKind Kind, float Size, Container Item)> Items = new();
        public float Spacing;

        protected override IEnumerable<Element> Children => Items.Select(item => item.Item);

        private float TotalSpacing => Spacing * Math.Max(0, Items.Count - 1);

        private float[] Widths(Size available)
        {
            var widths = new float[Items.Count];
            var free = available.Width - TotalSpacing - Items.Where(item => item.Kind == RowItemKind.Constant).Sum(item => item.Size);
            for (var index = 0; index < Items.Count; index++)
            {
                var (kind, size, item) = Items[index];
                if (kind == RowItemKind.Constant)
                    widths[index] = size;
                if (kind != RowItemKind.Auto)
                    continue;
                var plan = item.Measure(new Size(Math.Max(0, free), available.Height));
                widths[index] = plan.Fits ? plan.Width : 0;
                free -= widths[index];
            }
            var relativeTotal = Items.Where(item => item.Kind == RowItemKind.Relative).Sum(item => item.Size);
            for (var index = 0; index < Items.Count; index++)
                if (Items[index].Kind == RowItemKind.Relative && relativeTotal > 0)
                    widths[index] = Math.Max(0, free) * Items[index].Size / relativeTotal;
            return widths;
        }

        public override Plan Measure(Size available)
        {
            var widths = Widths(available);
            float height = 0;
            for (var index = 0; index < Items.Count; index++)
            {
                var plan = Items[index].Item.Measure(new Size(widths[index], available.Height));
                // A child that can only render partly makes the whole row wrap in this stub, and
                // Draw always reports the row as finished, whereas QuestPDF's Row can render
                // partially and continue its items on the next page.
                if (plan.Kind != PlanKind.Full)
                    return Plan.Wrap;
                height = Math.Max(height, plan.Height);
            }
            return Plan.Full(widths.Sum() + TotalSpacing, height);
        }

        public override bool Draw(Size available)
        {
            var widths = Widths(available);
            float x = 0;
            for (var index = 0; index < Items.Count; index++)
            {
                DrawAt(Items[index].Item, x, 0, new Size(widths[index], available.Height));
                x += widths[index] + Spacing;
            }
            return true;
        }
    }

    internal sealed class LayersElement : Element
    {
        public readonly List<(Container Layer, bool Primary)> Layers = new();

        protected override IEnumerable<Element> Children => Layers.Select(layer => layer.Layer);

        /// <summary>
        /// With no primary layer this measures as an empty full plan, and with several it uses the
        /// first, whereas QuestPDF requires exactly one primary layer and throws otherwise.
        /// </summary>
        public override Plan Measure(Size available) =>
            Layers.Where(layer => layer.Primary).Select(layer => layer.Layer.Measure(available)).FirstOrDefault(Plan.Full(0, 0));

        public override bool Draw(Size available)
        {
            var finished = true;
            foreach (var (layer, primary) in Layers)
            {
                var layerFinished = DrawAt(layer, 0, 0, available);
                finished &= !primary || layerFinished;
            }
            return finished;
        }
    }

    /// <summary>
    /// Items are placed left to right and wrapped onto new lines with no spacing or alignment
    /// options, unlike QuestPDF's Inlined, which offers horizontal and vertical spacing and
    /// alignment.
    /// </summary>
    internal sealed class InlinedElement : Element
    {
        public readonly List<Container> Items = new();

        protected override IEnumerable<Element> Children => Items;

        public override Plan Measure(Size available) => Walk(available, false);

        public override bool Draw(Size available)
        {
            Walk(available, true);
            return true;
        }

        private Plan Walk(Size available, bool draw)
        {
            float x = 0, y = 0, lineHeight = 0, width = 0;
            foreach (var item in Items)
            {
                var plan = item.Measure(available);
                if (!plan.Fits)
                    plan = Plan.Full(0, 0);
                if (x > 0 && x + plan.Width > available.Width + Tolerance)
                {
                    y += lineHeight;
                    x = lineHeight = 0;
                }
                if (draw)
                    DrawAt(item, x, y, new Size(plan.Width, plan.Height));
                x += plan.Width;
                width = Math.Max(width, x);
                lineHeight = Math.Max(lineHeight, plan.Height);
            }
            return y + lineHeight > available.Height + Tolerance ? Plan.Wrap : Plan.Full(width, y + lineHeight);
        }
    }
}
