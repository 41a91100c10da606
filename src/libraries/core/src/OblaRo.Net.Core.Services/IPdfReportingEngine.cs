/*
 * A reporting engine for PDF output that also exposes a transcript toolkit.
 */
using OblaRo.Transcripts;

namespace OblaRo.Services
{
    public interface IPdfReportingEngine : IReportingEngine
    {
        ITranscriptToolkit TranscriptToolkit { get; }
    }
}
