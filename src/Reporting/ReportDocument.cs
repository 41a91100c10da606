/*
 * Lays out a list of reports as one QuestPDF document, in list order. Compose walks the reports
 * with a cursor, and ComposeReport picks a layout by each report's runtime type, adding a cover
 * page first when one is set. Each step returns a container that the next step builds on. The
 * metadata's creation date is the local time at the moment it is requested.
 */
using OblaRo.Collections;
using OblaRo.Settings;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace OblaRo.Reporting
{
    public class ReportDocument : IDocument
    {
        public ReportDocument(IReadOnlyArray<Report> reports)
        {
            Reports = reports;
        }

        public void Compose(IDocumentContainer container)
        {
            // NextReport increments before it reads, so -1 makes the first call land on index 0;
            // resetting here also lets a later Compose call start again from the first report.
            _reportIndex = -1;

            // Reassigning keeps the chain going: each report is composed onto the container
            // returned for the one before it.
            while (NextReport())
                container = ComposeReport(container, CurrentReport);
        }

        public DocumentMetadata GetMetadata()
        {
            return new DocumentMetadata { Author = "OblaRo", CreationDate = DateTime.Now };
        }

        protected virtual IDocumentContainer ComposeReport(IDocumentContainer container, Report report)
        {
            switch (report)
            {
                case DesignationReport designationReport:
                    if (designationReport.CoverPage is not null)
                        container = container.CoverPage(designationReport);
                    return container.DesignationPage(designationReport);

                case ObjectionReport objectionReport:
                    if (objectionReport.CoverPage is not null)
                        container = container.CoverPage(objectionReport);
                    return container.ObjectionReportPage(objectionReport);

                case TranscriptReport transcriptReport:
                    if (transcriptReport.ReportType.IsCondensed())
                    {
                        if (transcriptReport.CoverPage is not null)
                            container = container.CoverPage(transcriptReport);
                        return container.CondensedTranscriptPages(transcriptReport);
                    }
                    else
                    {
                        if (transcriptReport.CoverPage is not null)
                            container = container.CoverPage(transcriptReport);
                        return container.StandardTranscriptPages(transcriptReport);
                    }
            }

            // Reports of any other type add nothing and pass the container through unchanged.
            return container;
        }

        /// <summary>
        /// Returns false once past the end without changing CurrentReport, so an empty list
        /// composes nothing.
        /// </summary>
        private bool NextReport()
        {
            _reportIndex++;
            if (_reportIndex >= Reports.Count)
                return false;

            CurrentReport = Reports[_reportIndex];

            return true;
        }

        private IReadOnlyArray<Report> Reports { get; }

        private Report CurrentReport { get; set; }
        private int _reportIndex;
    }
}
