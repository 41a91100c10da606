/*
 * Settings shared by every report kind: naming, page header, an optional cover page, style, paths,
 * the highlighters it lists and colour options. The report kinds in this document derive from it
 * and add their own content.
 */
using OblaRo.IO;

namespace OblaRo.Reporting
{
    public abstract class Report
    {
        public string ReportName { get; set; } = string.Empty;

        public string PageHeader { get; set; } = string.Empty;

        public ReportCoverPage? CoverPage { get; set; }

        /// <summary>
        /// Defaults to New, the enum's first member.
        /// </summary>
        public ReportStyle Style { get; set; } = ReportStyle.New;

        /// <summary>
        /// Unlike its neighbours it has no initializer, so it stays null until it is set.
        /// </summary>
        public IPaths Paths { get; set; }

        public List<ReportHighlighterSummary> Highlighters { get; set; } = new();

        public bool PrintColorKey { get; set; }

        /// <summary>The lightness (0..1) above which highlighter colours are darkened before they are used for text.</summary>
        public float MaxPerceivedTextLightness { get; set; } = 1f;
    }

    public enum ReportStyle
    {
        New,
        Legacy
    }

    public class ReportCoverPage
    {
        public string Title { get; set; } = string.Empty;

        public string Subtitle { get; set; } = string.Empty;

        public string Id { get; set; } = string.Empty;

        public string Date { get; set; } = string.Empty;
    }
}
