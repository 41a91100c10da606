// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Elements
{
    public interface IDynamicElement
    {
    }

    public interface IDynamicComponent<TState>
    {
        TState State { get; set; }

        DynamicComponentComposeResult Compose(DynamicContext context);
    }

    public class DynamicComponentComposeResult
    {
        public IDynamicElement? Content { get; set; }

        public bool HasMoreContent { get; set; }
    }

    public class DynamicContext
    {
        private readonly TextStyle style;

        internal DynamicContext(Size availableSize, TextStyle style)
        {
            AvailableSize = availableSize;
            this.style = style;
        }

        public Size AvailableSize { get; }

        public IDynamicElement CreateElement(Action<IContainer> content)
        {
            var element = new DynamicContent();
            content(element);
            element.Inherit(style);
            return element;
        }
    }

    internal sealed class DynamicContent : Container, IDynamicElement
    {
    }

    internal sealed class DynamicElement(Func<DynamicContext, DynamicComponentComposeResult> compose) : Element
    {
        private readonly List<(Element? Content, bool HasMore)> pages = new();
        private TextStyle style = TextStyle.LibraryDefault;
        private int nextPage;

        private bool IsFinished => nextPage > 0 && !pages[nextPage - 1].HasMore;

        protected override IEnumerable<Element> Children => pages.Where(page => page.Content != null).Select(page => page.Content!);

        public override void Inherit(TextStyle style) => this.style = style;

        public override void Reset()
        {
            base.Reset();
            nextPage = 0;
        }

        /// <summary>
        /// Compose runs at most once per page index, and its result is reused by later measures,
        /// draws and render passes. The component's State is never saved or restored, unlike
        /// QuestPDF, which composes on each pass and restores State after measuring.
        /// </summary>
        private (Element? Content, bool HasMore) Page(Size available)
        {
            if (nextPage == pages.Count)
            {
                var result = compose(new DynamicContext(available, style));
                pages.Add((result.Content as Element, result.HasMoreContent));
            }
            return pages[nextPage];
        }

        public override Plan Measure(Size available)
        {
            if (IsFinished)
                return Plan.Full(0, 0);
            var (content, hasMore) = Page(available);
            var plan = content?.Measure(available) ?? Plan.Full(0, 0);
            return plan.Fits ? plan with { Kind = hasMore ? PlanKind.Partial : PlanKind.Full } : plan;
        }

        public override bool Draw(Size available)
        {
            if (IsFinished)
                return true;
            var (content, hasMore) = Page(available);
            content?.Draw(available);
            nextPage++;
            return !hasMore;
        }
    }
}
