// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    public class Document : IDocument
    {
        private readonly DocumentContainer pages = new();

        private Document()
        {
        }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document.pages);
            return document;
        }

        public void Compose(IDocumentContainer container) => ((DocumentContainer)container).Pages.AddRange(pages.Pages);

        /// <summary>
        /// Gives a fresh default on every call, and the stub has no way to set metadata, unlike
        /// QuestPDF, whose document returns what WithMetadata set.
        /// </summary>
        public DocumentMetadata GetMetadata() => new();
    }

    public class PageDescriptor
    {
        /// <summary>
        /// Pages default to Letter in this stub, unlike QuestPDF, where a page with no size set is
        /// A4.
        /// </summary>
        internal PageSize PageSize = PageSizes.Letter;
        internal float LeftMargin, TopMargin, RightMargin, BottomMargin;
        internal string? Color;
        internal Func<TextStyle, TextStyle>? TextStyleHandler;
        internal readonly Container HeaderSlot = new(), FooterSlot = new(), ContentSlot = new(), BackgroundSlot = new();

        internal PageDescriptor()
        {
        }

        public void Size(PageSize size) => PageSize = size;

        public void Margin(float all) => LeftMargin = TopMargin = RightMargin = BottomMargin = all;

        public void MarginTop(float top) => TopMargin = top;

        public void MarginHorizontal(float horizontal) => LeftMargin = RightMargin = horizontal;

        public void MarginVertical(float vertical) => TopMargin = BottomMargin = vertical;

        public void PageColor(string color) => Color = color;

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyleHandler = handler;

        public IContainer Header() => HeaderSlot;

        public IContainer Footer() => FooterSlot;

        public IContainer Content() => ContentSlot;

        public IContainer Background() => BackgroundSlot;

        internal IEnumerable<Container> Slots => [BackgroundSlot, HeaderSlot, ContentSlot, FooterSlot];
    }

    public static class DocumentExtensions
    {
        public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            ((DocumentContainer)container).Pages.Add(page);
            return container;
        }

        public static void GeneratePdf(this IDocument document, string filePath) => DocumentRenderer.Write(document, filePath);
    }

    internal sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new();
    }

    internal static class DocumentRenderer
    {
        public static void Write(IDocument document, string filePath)
        {
            var container = new DocumentContainer();
            document.Compose(container);
            var metadata = document.GetMetadata();
            foreach (var page in container.Pages)
            {
                var style = TextStyle.LibraryDefault.Over(page.TextStyleHandler?.Invoke(TextStyle.LibraryDefault) ?? new TextStyle());
                foreach (var slot in page.Slots)
                    slot.Inherit(style);
            }

            var state = Element.State = new RenderState();
            int totalPages;
            using (var layoutCanvas = new SKNoDrawCanvas(1, 1))
            {
                state.Canvas = layoutCanvas;
                totalPages = Run(container.Pages, null);
            }

            var pdfMetadata = SKDocumentPdfMetadata.Default;
            pdfMetadata.Author = metadata.Author;
            pdfMetadata.Creation = metadata.CreationDate;
            pdfMetadata.Modified = metadata.CreationDate;
            using var stream = File.Create(filePath);
            using var pdf = SKDocument.CreatePdf(stream, pdfMetadata);
            state.Painting = true;
            state.TotalPages = totalPages;
            Run(container.Pages, pdf);
            pdf.Close();
        }

        private static int Run(List<PageDescriptor> pages, SKDocument? pdf)
        {
            var state = Element.State;
            state.PageNumber = 0;
            foreach (var slot in pages.SelectMany(page => page.Slots))
                slot.Reset();
            foreach (var page in pages)
            {
                bool finished;
                do
                {
                    // Going past the threshold throws InvalidOperationException in this stub,
                    // where QuestPDF throws its DocumentLayoutException.
                    if (++state.PageNumber > Settings.DocumentLayoutExceptionThreshold)
                        throw new InvalidOperationException(
                            $"The document needs more than {Settings.DocumentLayoutExceptionThreshold} pages; its content probably never fits a page.");
                    finished = DrawPage(page, pdf);
                }
                while (!finished);
            }
            return state.PageNumber;
        }

        private static bool DrawPage(PageDescriptor page, SKDocument? pdf)
        {
            var state = Element.State;
            float width = page.PageSize.Width, height = page.PageSize.Height;
            if (pdf != null)
                state.Canvas = pdf.BeginPage(width, height);

            var inner = new Size(width - page.LeftMargin - page.RightMargin, height - page.TopMargin - page.BottomMargin);
            foreach (var slot in new[] { page.BackgroundSlot, page.HeaderSlot, page.FooterSlot })
                slot.Reset();
            var header = page.HeaderSlot.Measure(inner);
            var headerHeight = header.Fits ? header.Height : 0;
            var footer = page.FooterSlot.Measure(new Size(inner.Width, inner.Height - headerHeight));
            var footerHeight = footer.Fits ? footer.Height : 0;
            var content = new Size(inner.Width, Math.Max(0, inner.Height - headerHeight - footerHeight));
            state.ContentHeight = content.Height;

            Element.Fill(new SKRect(0, 0, width, height), page.Color);
            Element.DrawAt(page.BackgroundSlot, 0, 0, new Size(width, height));
            Element.DrawAt(page.HeaderSlot, page.LeftMargin, page.TopMargin, new Size(inner.Width, headerHeight));
            state.Force = !page.ContentSlot.Measure(content).Fits;
            var finished = Element.DrawAt(page.ContentSlot, page.LeftMargin, page.TopMargin + headerHeight, content, state.Force);
            state.Force = false;
            Element.DrawAt(page.FooterSlot, page.LeftMargin, height - page.BottomMargin - footerHeight, new Size(inner.Width, footerHeight));

            pdf?.EndPage();
            return finished;
        }
    }
}
