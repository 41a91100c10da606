using OblaRo.Transcripts;

namespace OblaRo.Models
{
    /// <summary>A stretch of a deposition, bounded by its <see cref="Limit"/>.</summary>
    public class DepositionSegment
    {
        public SegmentLimit Limit { get; set; } = new();
    }

    public class SegmentLimit
    {
        public PageLine FirstPageLine { get; set; }

        public PageLine LastPageLine { get; set; }
    }
}
