namespace OblaRo.Reporting
{
    public class ObjectionReport : Report
    {
        /// <summary>The table's columns, left to right.</summary>
        public List<ObjectionReportColumn> Columns { get; set; } = new();

        /// <summary>The table's elements in the order they are written.</summary>
        public List<ObjectionReportDeposition> Elements { get; set; } = new();

        public DesignationArrangement DesignationArrangement { get; set; }
    }

    public enum DesignationArrangement
    {
        /// <summary>Each column's elements follow each other.</summary>
        Together,
        /// <summary>Designations sit beside each other, each element following the last designation of its column.</summary>
        DesignationsSideBySide,
        /// <summary>Every element starts below the one before it.</summary>
        LineByLine
    }

    public enum Party
    {
        Plaintiff,
        Defendant
    }

    /// <summary>The fields of an objection report format; a format names them as "&lt;Objection_Group&gt;" and so on.</summary>
    public enum ObjectionReportFieldType
    {
        Objection_Group,
        Objection_Text,
        Response_Group,
        Response_Text,
        Ruling_Group,
        Ruling_Text
    }
}
