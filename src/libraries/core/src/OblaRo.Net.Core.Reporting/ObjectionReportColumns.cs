using OblaRo.Drawing;

namespace OblaRo.Reporting
{
    public class ObjectionReportColumn
    {
        public string Header { get; set; } = string.Empty;
    }

    public class DesignationsColumn : ObjectionReportColumn
    {
    }

    public class CountersColumn : ObjectionReportColumn
    {
    }

    /// <summary>A column of statements by either side, each side with its own format and colour.</summary>
    public abstract class ObjectionReportPartyColumn : ObjectionReportColumn
    {
        public string PlaintiffFormat { get; set; } = string.Empty;

        public string DefendantFormat { get; set; } = string.Empty;

        public Color PlaintiffColor { get; set; }

        public Color DefendantColor { get; set; }
    }

    public class ObjectionsColumn : ObjectionReportPartyColumn
    {
        /// <summary>The index in <see cref="ObjectionReport.Columns"/> of the column objected to.</summary>
        public int ObjectingToColumnIndex { get; set; }
    }

    public class ResponsesColumn : ObjectionReportPartyColumn
    {
        /// <summary>The index in <see cref="ObjectionReport.Columns"/> of the objections column responded to.</summary>
        public int RespondingToColumnIndex { get; set; }
    }

    public class RulingsColumn : ObjectionReportPartyColumn
    {
        /// <summary>The index in <see cref="ObjectionReport.Columns"/> of the objections column ruled on.</summary>
        public int RulingOnColumnIndex { get; set; }
    }
}
