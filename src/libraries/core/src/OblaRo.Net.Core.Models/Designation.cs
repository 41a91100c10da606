using OblaRo.Collections;
using OblaRo.Transcripts;
using System.Linq;

namespace OblaRo.Models
{
    /// <summary>A span of a segment's transcript lines, marked with a highlighter.</summary>
    public class Designation
    {
        public DepositionSegment? Parent { get; set; }

        public Limit Limit { get; set; } = new();

        /// <summary>The transcript lines from the limit's first to its last page:line.</summary>
        public IReadOnlyArray<TranscriptLine> GetDesignationLines()
        {
            var lines = Parent?.Parent?.Transcript?.Lines ?? ReadOnlyArray<TranscriptLine>.Empty;

            return lines.Where(l => !(l.PageLine < Limit.FirstPageLine) && !(l.PageLine > Limit.LastPageLine)).ToReadOnly();
        }
    }
}
