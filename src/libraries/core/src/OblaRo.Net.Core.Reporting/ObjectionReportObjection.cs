/*
 * An objection together with the responses and rulings made on it. Each of the three records the
 * column it sits in and holds a statement giving the side, the line range and the text. Responses
 * and rulings are kept in lists, so an objection may have none or several.
 */
using OblaRo.Models;

namespace OblaRo.Reporting
{
    public class ObjectionReportObjection
    {
        /// <summary>
        /// Response and ruling columns refer back to a column like this one by its index in the
        /// report's columns.
        /// </summary>
        public ObjectionsColumn Column { get; set; }

        public ObjectionReportStatement Objection { get; set; } = new();

        public List<ObjectionReportResponse> Responses { get; set; } = new();

        public List<ObjectionReportRuling> Rulings { get; set; } = new();
    }

    public class ObjectionReportResponse
    {
        public ResponsesColumn Column { get; set; }

        public ObjectionReportStatement Response { get; set; } = new();
    }

    public class ObjectionReportRuling
    {
        public RulingsColumn Column { get; set; }

        public ObjectionReportStatement Ruling { get; set; } = new();
    }

    /// <summary>What one side states about a range of lines.</summary>
    public class ObjectionReportStatement
    {
        public Party Side { get; set; }

        public PageLineRange Range { get; set; } = new();

        public string Text { get; set; } = string.Empty;
    }
}
