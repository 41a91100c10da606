using OblaRo.Collections;
using OblaRo.Models;
using OblaRo.Transcripts;

namespace OblaRo.Reporting
{
    public class TranscriptReport : Report
    {
        public TranscriptReportType ReportType { get; set; }

        public List<TranscriptReportDeposition> Depositions { get; set; } = new();

        /// <summary>Whether a condensed report prints the first page of its first deposition on a full sheet.</summary>
        public bool IsFirstPageFull { get; set; }

        public bool HighlightDesignationText { get; set; }

        /// <summary>The least lightness (0..1) of the background behind highlighted text.</summary>
        public float MinHighlightLightness { get; set; }
    }

    public class TranscriptReportDeposition
    {
        public string Name { get; set; } = string.Empty;

        public DateTime Date { get; set; }

        public PageLineRange PageLineRange { get; set; } = new();

        /// <summary>The transcript lines in page-line order.</summary>
        public IReadOnlyArray<TranscriptReportLine> Lines { get; set; } = ReadOnlyArray<TranscriptReportLine>.Empty;

        /// <summary>The number of highlighters whose colour bars are drawn beside each line.</summary>
        public int HighlighterCount { get; set; }
    }

    public class TranscriptReportLine
    {
        public TranscriptLine Line { get; set; }

        public List<ReportHighlighterSummary>? Highlighters { get; set; }

        public Highlighter? PrimaryHighlighter { get; set; }
    }
}
