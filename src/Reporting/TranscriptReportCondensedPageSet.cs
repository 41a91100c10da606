/*
 * Renders a deposition's transcript as condensed pages through QuestPDF's dynamic-component
 * mechanism, four transcript pages per call. State holds the index of the first transcript page of
 * the next chunk. Each Compose draws that chunk scaled to the space available, advances State by
 * four, and asks for another call while pages remain.
 */
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace OblaRo.Reporting
{
    public class TranscriptReportCondensedPageSet : IDynamicComponent<int>
    {
        public TranscriptReportCondensedPageSet(int transcriptPageIndex, TranscriptReportDeposition deposition, TranscriptReport report)
        {
            Report = report;
            Deposition = deposition;
            State = transcriptPageIndex;
        }

        public DynamicComponentComposeResult Compose(DynamicContext ctx)
        {
            var transcriptPageCount = Deposition.PageLineRange.PageCount;
            var transcriptPageIndex = State;

            var element = ctx.CreateElement(container =>
            {
                // Fixing width and height to the available space and applying ScaleToFit shrinks
                // the chunk to that area.
                container
                    .Width(ctx.AvailableSize.Width)
                    .Height(ctx.AvailableSize.Height)
                    .Extend()
                    .ScaleToFit()
                    .Column(cc => cc.CondensedTranscriptPages(ctx.AvailableSize.Height, transcriptPageIndex, Deposition, Report));
            });

            // Since each transcript page consists of four condensed pages we increase the state to point to the
            // start of the next page container.
            State = transcriptPageIndex + 4;

            // With 10 transcript pages starting at 0, the calls cover 0, 4 and 8; after the third,
            // State is 12, which is not below 10, so composition stops.
            return new DynamicComponentComposeResult { Content = element, HasMoreContent = State < transcriptPageCount };
        }

        private TranscriptReport Report { get; }

        private TranscriptReportDeposition Deposition { get; }

        public int State { get; set; }
    }
}
