using OblaRo.Transcripts;

namespace OblaRo.Models
{
    /// <summary>A span of transcript lines from <see cref="Begin"/> to <see cref="End"/>, both inclusive.</summary>
    public class PageLineRange
    {
        public PageLine Begin { get; set; }

        public PageLine End { get; set; }

        public int BeginPage => Begin.Page;

        public int PageCount => End.Page - Begin.Page + 1;

        public override string ToString() => $"{Begin} - {End}";
    }
}
