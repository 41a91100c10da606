using OblaRo.Drawing;

namespace OblaRo.Reporting
{
    /// <summary>A highlighter as a report lists it: its colour and the run time of what it marks.</summary>
    public class ReportHighlighterSummary
    {
        public int Id { get; set; }

        /// <summary>The highlighter's position among the report's highlighters.</summary>
        public int Index { get; set; }

        public string Name { get; set; } = string.Empty;

        public Color Color { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
