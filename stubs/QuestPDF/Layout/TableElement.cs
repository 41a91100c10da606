// Stand-in for QuestPDF, which no package registry here serves.
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout
{
    internal sealed class TableCell : Container, ITableCellContainer
    {
        public int Top, Left, Rows = 1, Columns = 1;
        public bool Finished;

        public override void Reset()
        {
            base.Reset();
            Finished = false;
        }

        public ITableCellContainer Row(uint row) => Change(() => Top = (int)Math.Max(1, row) - 1);

        public ITableCellContainer Column(uint column) => Change(() => Left = (int)Math.Max(1, column) - 1);

        public ITableCellContainer RowSpan(uint rows) => Change(() => Rows = (int)Math.Max(1, rows));

        public ITableCellContainer ColumnSpan(uint columns) => Change(() => Columns = (int)Math.Max(1, columns));

        private TableCell Change(Action change)
        {
            change();
            return this;
        }
    }

    internal sealed class TableElement : Element
    {
        public readonly List<(float Size, bool Relative)> ColumnSizes = new();
        public readonly List<TableCell> Cells = new();
        public readonly List<TableCell> HeaderCells = new();
        private int nextRow;
        private float preparedWidth = -1;
        private float[] columnEdges = [];
        private float[] rowHeights = [];
        private float[] headerHeights = [];
        private int[] groupEnds = [];

        protected override IEnumerable<Element> Children => Cells.Concat(HeaderCells);

        public override void Reset()
        {
            base.Reset();
            nextRow = 0;
            preparedWidth = -1;
        }

        public override Plan Measure(Size available) => Walk(available, false);

        public override bool Draw(Size available)
        {
            Walk(available, true);
            return nextRow >= rowHeights.Length;
        }

        private Plan Walk(Size available, bool draw)
        {
            Prepare(available.Width);
            var headerHeight = headerHeights.Sum();
            var rowCount = rowHeights.Length;
            var forced = draw && State.Force;
            var y = headerHeight;
            var end = nextRow;
            while (end < rowCount)
            {
                var groupEnd = groupEnds[end];
                var groupHeight = Sum(rowHeights, end, groupEnd + 1);
                if (y + groupHeight <= available.Height + Tolerance)
                {
                    y += groupHeight;
                    end = groupEnd + 1;
                    continue;
                }
                var fitsOnePage = groupHeight + headerHeight <= State.ContentHeight + Tolerance;
                if (fitsOnePage && !(forced && end == nextRow))
                    break;
                while (end <= groupEnd && y + rowHeights[end] <= available.Height + Tolerance)
                    y += rowHeights[end++];
                break;
            }
            if (end == nextRow && nextRow < rowCount)
            {
                if (!forced)
                    return Plan.Wrap;
                y += rowHeights[end++];
            }
            if (draw)
            {
                State.Force = false;
                HeaderCells.ForEach(cell => cell.Reset());
                DrawRows(HeaderCells, headerHeights, 0, headerHeights.Length, 0);
                DrawRows(Cells, rowHeights, nextRow, end, headerHeight);
                nextRow = end;
            }
            return new Plan(end >= rowCount ? PlanKind.Full : PlanKind.Partial, columnEdges[^1], y);
        }

        private void Prepare(float width)
        {
            if (preparedWidth == width)
                return;
            preparedWidth = width;
            var fixedWidth = ColumnSizes.Where(column => !column.Relative).Sum(column => column.Size);
            var relativeTotal = ColumnSizes.Where(column => column.Relative).Sum(column => column.Size);
            var free = Math.Max(0, width - fixedWidth);
            columnEdges = new float[ColumnSizes.Count + 1];
            for (var index = 0; index < ColumnSizes.Count; index++)
            {
                var (size, relative) = ColumnSizes[index];
                columnEdges[index + 1] = columnEdges[index] + (relative ? (relativeTotal > 0 ? free * size / relativeTotal : 0) : size);
            }
            headerHeights = MeasureRows(HeaderCells);
            rowHeights = MeasureRows(Cells);

            var spanEnds = Enumerable.Range(0, rowHeights.Length).ToArray();
            foreach (var cell in Cells.Where(IsPlaced))
                spanEnds[cell.Top] = Math.Max(spanEnds[cell.Top], cell.Top + cell.Rows - 1);
            groupEnds = new int[rowHeights.Length];
            for (var start = 0; start < rowHeights.Length;)
            {
                var end = start;
                for (var row = start; row <= end; row++)
                    end = Math.Max(end, spanEnds[row]);
                Array.Fill(groupEnds, end, start, end - start + 1);
                start = end + 1;
            }
        }

        private bool IsPlaced(TableCell cell) => cell.Left < ColumnSizes.Count;

        private (float Left, float Right) Edges(TableCell cell) =>
            (columnEdges[cell.Left], columnEdges[Math.Min(cell.Left + cell.Columns, ColumnSizes.Count)]);

        private float[] MeasureRows(List<TableCell> cells)
        {
            var placed = cells.Where(IsPlaced).ToList();
            var heights = new float[placed.Count == 0 ? 0 : placed.Max(cell => cell.Top + cell.Rows)];
            foreach (var cell in placed.OrderBy(cell => cell.Rows).ThenBy(cell => cell.Top + cell.Rows))
            {
                var (left, right) = Edges(cell);
                var plan = cell.Measure(new Size(right - left, Unbounded));
                var missing = (plan.Fits ? plan.Height : 0) - Sum(heights, cell.Top, cell.Top + cell.Rows);
                if (missing > 0)
                    heights[cell.Top + cell.Rows - 1] += missing;
            }
            return heights;
        }

        private void DrawRows(List<TableCell> cells, float[] heights, int firstRow, int endRow, float top)
        {
            foreach (var cell in cells.Where(cell => IsPlaced(cell) && !cell.Finished && cell.Top < endRow && cell.Top + cell.Rows > firstRow))
            {
                var (left, right) = Edges(cell);
                var visibleStart = Math.Max(cell.Top, firstRow);
                var visibleEnd = Math.Min(cell.Top + cell.Rows, endRow);
                var size = new Size(right - left, Sum(heights, visibleStart, visibleEnd));
                var clip = visibleStart > cell.Top || visibleEnd < cell.Top + cell.Rows;
                cell.Finished = DrawAt(cell, left, top + Sum(heights, firstRow, visibleStart), size, clip);
            }
        }

        private static float Sum(float[] values, int start, int end)
        {
            float total = 0;
            for (var index = start; index < end; index++)
                total += values[index];
            return total;
        }
    }
}
