namespace OblaRo.Reporting
{
    public enum TranscriptReportType
    {
        Standard,
        /// <summary>Four pages to a sheet, the second under the first.</summary>
        Condensed,
        /// <summary>Four pages to a sheet, the second beside the first.</summary>
        CondensedRowFirst
    }

    public static class TranscriptReportTypeExtensions
    {
        public static bool IsCondensed(this TranscriptReportType type)
        {
            return type is TranscriptReportType.Condensed or TranscriptReportType.CondensedRowFirst;
        }
    }
}
