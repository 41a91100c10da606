using OblaRo.Models;
using OblaRo.Transcripts;

namespace OblaRo.Reporting
{
    public class ReportElement
    {
        /// <summary>The table rows the element occupies once it is written.</summary>
        public RangeI VerticalRange { get; set; }
    }

    public class ObjectionReportDeposition : ReportElement
    {
        public ObjectionReportColumn Column { get; set; }
    }

    public class ObjectionReportTranscriptText : ObjectionReportDeposition
    {
        public List<TranscriptLine> Lines { get; set; } = new();
    }

    public class ObjectionReportDesignation : ObjectionReportTranscriptText
    {
        public Highlighter Highlighter { get; set; }
    }

    /// <summary>The designations of one deposition range with the objections to them.</summary>
    public class ObjectionReportDesignations : ObjectionReportDeposition
    {
        /// <summary>The position of this block among the report's designation blocks.</summary>
        public int Index { get; set; }

        public Deposition Deposition { get; set; }

        public PageLineRange PageLineRange { get; set; } = new();

        public List<ObjectionReportDesignation> Designations { get; set; } = new();

        public List<ObjectionReportObjection> Objections { get; set; } = new();
    }

    public class ObjectionReportDepositionHeader : ObjectionReportDeposition
    {
        public Deposition Deposition { get; set; }

        public List<DepositionSegment> Segments { get; set; } = new();
    }
}
