// Stand-in for QuestPDF, which no package registry here serves.
using SkiaSharp;

namespace QuestPDF.Infrastructure
{
    public interface IDocument
    {
        void Compose(IDocumentContainer container);

        DocumentMetadata GetMetadata();
    }

    public interface IDocumentContainer
    {
    }

    public interface IContainer
    {
    }

    public interface ITableCellContainer : IContainer
    {
        ITableCellContainer Row(uint row);

        ITableCellContainer Column(uint column);

        ITableCellContainer RowSpan(uint rows);

        ITableCellContainer ColumnSpan(uint columns);
    }

    public delegate void DrawOnCanvas(SKCanvas canvas, Size size);

    /// <summary>
    /// Only FitArea is declared here, whereas QuestPDF's ImageScaling also offers FitWidth,
    /// FitHeight and Resize.
    /// </summary>
    public enum ImageScaling
    {
        FitArea
    }

    /// <summary>
    /// Holds only Author and CreationDate, while QuestPDF's DocumentMetadata also carries Title,
    /// Subject, Keywords, Creator and Producer.
    /// </summary>
    public class DocumentMetadata
    {
        public string? Author { get; set; }

        public DateTime CreationDate { get; set; } = DateTime.Now;
    }

    public readonly struct Size
    {
        internal Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }
    }

    public class TextStyle
    {
        internal static readonly TextStyle LibraryDefault = new() { SizeInPoints = 12, ColorHex = "#000000", IsBold = false };

        internal string? FamilyName { get; private init; }

        internal float? SizeInPoints { get; private init; }

        internal string? ColorHex { get; private init; }

        internal bool? IsBold { get; private init; }

        public TextStyle FontFamily(string family) => Over(new TextStyle { FamilyName = family });

        public TextStyle FontSize(float size) => Over(new TextStyle { SizeInPoints = size });

        public TextStyle FontColor(string color) => Over(new TextStyle { ColorHex = color });

        public TextStyle Bold() => Over(new TextStyle { IsBold = true });

        internal TextStyle Over(TextStyle top) => new()
        {
            FamilyName = top.FamilyName ?? FamilyName,
            SizeInPoints = top.SizeInPoints ?? SizeInPoints,
            ColorHex = top.ColorHex ?? ColorHex,
            IsBold = top.IsBold ?? IsBold
        };
    }
}
