// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent
{
    public class ColumnDescriptor
    {
        private readonly ColumnElement column;

        internal ColumnDescriptor(ColumnElement column) => this.column = column;

        public IContainer Item()
        {
            var item = new Container();
            column.Items.Add(item);
            return item;
        }

        public void Spacing(float spacing) => column.Spacing = spacing;
    }

    public class RowDescriptor
    {
        private readonly RowElement row;

        internal RowDescriptor(RowElement row) => this.row = row;

        public IContainer RelativeItem(float size = 1) => Add(RowItemKind.Relative, size);

        public IContainer ConstantItem(float size) => Add(RowItemKind.Constant, size);

        public IContainer AutoItem() => Add(RowItemKind.Auto, 0);

        public void Spacing(float spacing) => row.Spacing = spacing;

        private IContainer Add(RowItemKind kind, float size)
        {
            var item = new Container();
            row.Items.Add((kind, size, item));
            return item;
        }
    }

    public class TableDescriptor
    {
        private readonly TableElement table;

        internal TableDescriptor(TableElement table) => this.table = table;

        public void ColumnsDefinition(Action<ColumnsDefinitionDescriptor> handler) => handler(new ColumnsDefinitionDescriptor(table));

        /// <summary>
        /// After the handler runs, this stub lays the new header cells left to right, in the order
        /// they were added, each one after the span of the one before, and it overwrites any Column
        /// call made on them. QuestPDF keeps explicit positions and moves to the next row when the
        /// columns run out.
        /// </summary>
        public void Header(Action<TableHeaderDescriptor> handler)
        {
            var first = table.HeaderCells.Count;
            handler(new TableHeaderDescriptor(table));
            var column = 0;
            foreach (var cell in table.HeaderCells.Skip(first))
            {
                cell.Left = column;
                column += cell.Columns;
            }
        }

        /// <summary>
        /// A cell given no Row or Column call stays at row 1, column 1 in this stub, so such cells
        /// pile onto one spot. QuestPDF instead places cells without a position automatically, in
        /// reading order.
        /// </summary>
        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            table.Cells.Add(cell);
            return cell;
        }
    }

    public class ColumnsDefinitionDescriptor
    {
        private readonly TableElement table;

        internal ColumnsDefinitionDescriptor(TableElement table) => this.table = table;

        public void ConstantColumn(float width) => table.ColumnSizes.Add((Math.Max(0, width), false));

        public void RelativeColumn(float size = 1) => table.ColumnSizes.Add((Math.Max(0, size), true));
    }

    public class TableHeaderDescriptor
    {
        private readonly TableElement table;

        internal TableHeaderDescriptor(TableElement table) => this.table = table;

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            table.HeaderCells.Add(cell);
            return cell;
        }
    }

    public class LayersDescriptor
    {
        private readonly LayersElement layers;

        internal LayersDescriptor(LayersElement layers) => this.layers = layers;

        public IContainer Layer() => Add(false);

        public IContainer PrimaryLayer() => Add(true);

        private IContainer Add(bool primary)
        {
            var layer = new Container();
            layers.Layers.Add((layer, primary));
            return layer;
        }
    }

    public class InlinedDescriptor
    {
        private readonly InlinedElement inlined;

        internal InlinedDescriptor(InlinedElement inlined) => this.inlined = inlined;

        public IContainer Item()
        {
            var item = new Container();
            inlined.Items.Add(item);
            return item;
        }
    }

    public class LineDescriptor
    {
        private readonly LineElement line;

        internal LineDescriptor(LineElement line) => this.line = line;

        public void LineColor(string color) => line.Color = color;
    }

    public class TextDescriptor
    {
        private readonly TextElement text;

        internal TextDescriptor(TextElement text) => this.text = text;

        public TextSpanDescriptor Span(string text) => Add(new TextSpan { Text = text ?? "" });

        public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Kind = SpanKind.PageNumber });

        public TextSpanDescriptor TotalPages() => Add(new TextSpan { Kind = SpanKind.TotalPages });

        public IContainer Element()
        {
            var inline = new Container();
            Add(new TextSpan { Kind = SpanKind.Element, Inline = inline });
            return inline;
        }

        private TextSpanDescriptor Add(TextSpan span)
        {
            text.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }
    }

    public class TextSpanDescriptor
    {
        private readonly TextSpan span;

        internal TextSpanDescriptor(TextSpan span) => this.span = span;

        public TextSpanDescriptor FontSize(float size) => Change(() => span.Style = span.Style.FontSize(size));

        public TextSpanDescriptor FontColor(string color) => Change(() => span.Style = span.Style.FontColor(color));

        public TextSpanDescriptor Bold() => Change(() => span.Style = span.Style.Bold());

        public TextSpanDescriptor Style(TextStyle style) => Change(() => span.Style = span.Style.Over(style));

        public TextSpanDescriptor LineHeight(float factor) => Change(() => span.LineHeight = factor);

        public TextSpanDescriptor WrapAnywhere() => Change(() => span.WrapAnywhere = true);

        private TextSpanDescriptor Change(Action change)
        {
            change();
            return this;
        }
    }
}
