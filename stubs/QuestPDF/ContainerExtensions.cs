// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent
{
    public static class ContainerExtensions
    {
        public static IContainer Padding(this IContainer container, float all) =>
            Merge<Padded>(container, padding => { padding.Left += all; padding.Top += all; padding.Right += all; padding.Bottom += all; });

        public static IContainer PaddingTop(this IContainer container, float top) => Merge<Padded>(container, padding => padding.Top += top);

        public static IContainer PaddingBottom(this IContainer container, float bottom) => Merge<Padded>(container, padding => padding.Bottom += bottom);

        public static IContainer PaddingLeft(this IContainer container, float left) => Merge<Padded>(container, padding => padding.Left += left);

        public static IContainer PaddingRight(this IContainer container, float right) => Merge<Padded>(container, padding => padding.Right += right);

        public static IContainer PaddingVertical(this IContainer container, float vertical) =>
            Merge<Padded>(container, padding => { padding.Top += vertical; padding.Bottom += vertical; });

        public static IContainer PaddingHorizontal(this IContainer container, float horizontal) =>
            Merge<Padded>(container, padding => { padding.Left += horizontal; padding.Right += horizontal; });

        public static IContainer Border(this IContainer container, float all) =>
            Merge<Bordered>(container, border => border.Left = border.Top = border.Right = border.Bottom = all);

        public static IContainer BorderTop(this IContainer container, float top) => Merge<Bordered>(container, border => border.Top = top);

        public static IContainer BorderBottom(this IContainer container, float bottom) => Merge<Bordered>(container, border => border.Bottom = bottom);

        public static IContainer BorderRight(this IContainer container, float right) => Merge<Bordered>(container, border => border.Right = right);

        public static IContainer BorderHorizontal(this IContainer container, float horizontal) =>
            Merge<Bordered>(container, border => border.Top = border.Bottom = horizontal);

        public static IContainer BorderColor(this IContainer container, string color) => Merge<Bordered>(container, border => border.Color = color);

        public static IContainer Background(this IContainer container, string? color) => Add(container, new Filled { Color = color });

        public static IContainer AlignLeft(this IContainer container) => Merge<Aligned>(container, align => align.Horizontal = 0);

        public static IContainer AlignCenter(this IContainer container) => Merge<Aligned>(container, align => align.Horizontal = 0.5f);

        public static IContainer AlignRight(this IContainer container) => Merge<Aligned>(container, align => align.Horizontal = 1);

        public static IContainer AlignTop(this IContainer container) => Merge<Aligned>(container, align => align.Vertical = 0);

        public static IContainer AlignMiddle(this IContainer container) => Merge<Aligned>(container, align => align.Vertical = 0.5f);

        public static IContainer AlignBottom(this IContainer container) => Merge<Aligned>(container, align => align.Vertical = 1);

        public static IContainer Width(this IContainer container, float width) => Merge<Constrained>(container, box => box.Width = width);

        public static IContainer Height(this IContainer container, float height) => Merge<Constrained>(container, box => box.Height = height);

        public static IContainer MaxHeight(this IContainer container, float height) => Merge<Constrained>(container, box => box.MaxHeight = height);

        public static IContainer Extend(this IContainer container) =>
            Merge<Constrained>(container, box => box.ExtendWidth = box.ExtendHeight = true);

        public static IContainer ExtendVertical(this IContainer container) => Merge<Constrained>(container, box => box.ExtendHeight = true);

        public static IContainer ScaleToFit(this IContainer container) => Add(container, new Scaled());

        public static IContainer ShowEntire(this IContainer container) => Add(container, new EntireOnly());

        public static IContainer ShowOnce(this IContainer container) => Add(container, new OnceOnly());

        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
            Add(container, new Styled(handler));

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
            handler(new ColumnDescriptor(Add(container, new ColumnElement())));

        public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
            handler(new RowDescriptor(Add(container, new RowElement())));

        public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
            handler(new TableDescriptor(Add(container, new TableElement())));

        public static void Layers(this IContainer container, Action<LayersDescriptor> handler) =>
            handler(new LayersDescriptor(Add(container, new LayersElement())));

        public static void Inlined(this IContainer container, Action<InlinedDescriptor> handler) =>
            handler(new InlinedDescriptor(Add(container, new InlinedElement())));

        public static void Canvas(this IContainer container, DrawOnCanvas draw) => Add(container, new CanvasElement(draw));

        /// <summary>
        /// The scaling argument is ignored in this stub, unlike QuestPDF, which applies it when
        /// sizing the image.
        /// </summary>
        public static void Image(this IContainer container, string path, ImageScaling scaling = ImageScaling.FitArea) =>
            Add(container, new ImageElement(path));

        public static LineDescriptor LineVertical(this IContainer container, float thickness) =>
            new(Add(container, new LineElement(thickness)));

        public static TextSpanDescriptor Text(this IContainer container, string text) =>
            new TextDescriptor(Add(container, new TextElement())).Span(text);

        public static void Text(this IContainer container, Action<TextDescriptor> content) =>
            content(new TextDescriptor(Add(container, new TextElement())));

        public static void Dynamic<TState>(this IContainer container, IDynamicComponent<TState> component) =>
            Add(container, new DynamicElement(component.Compose));

        private static T Add<T>(IContainer container, T element) where T : Element => ((Container)container).Set(element);

        private static T Merge<T>(IContainer container, Action<T> change) where T : Container, new()
        {
            var element = container is T same && same.Child == null ? same : Add(container, new T());
            change(element);
            return element;
        }
    }
}
