/*
 * Writes reports to a PDF through QuestPDF and hands back the path of the file it wrote. The
 * constructor sets process-wide QuestPDF options, and Generate builds a ReportDocument, picks the
 * output path through the file manager and renders synchronously.
 */
using OblaRo.Collections;
using OblaRo.IO;
using OblaRo.Reporting;
using OblaRo.Threading;
using OblaRo.Transcripts;
using QuestPDF;
using QuestPDF.Fluent;

namespace OblaRo.Services;

[ServiceRegistration(ServiceInstanceScope.Singleton, typeof(IPdfReportingEngine))]
public class QuestPdfReportingEngine : ServiceBase, IPdfReportingEngine, IReportingEngine
{
    public QuestPdfReportingEngine(ITranscriptToolkit transcriptToolkit, Lazy<IOblaRoContext> oblaRoContext) : base(oblaRoContext)
    {
        TranscriptToolkit = transcriptToolkit;
        
        // These are static library settings, so they affect every QuestPDF document in the
        // process, not only the ones made here.
        QuestPDF.Settings.DocumentLayoutExceptionThreshold = 100000;
        QuestPDF.Settings.EnableCaching = true;
        QuestPDF.Settings.EnableDebugging = false;
    }
    
    public Task<string> Generate(IReadOnlyArray<Report> reports, string outputPath, IExecutionStatus status)
    {
        try
        {
            var document = new ReportDocument(reports);
            // The file manager resolves the path, and that resolved path is both the one written
            // and the one returned.
            outputPath = this.OblaRoContext.FileManager.GetFirstAvailableFilePath(outputPath, null);
            document.GeneratePdf(outputPath);
            return Task.FromResult(outputPath);
        }
        catch (Exception ex)
        {
            // Failures come back as a faulted task, so callers see them only when they await the
            // result.
            return Task.FromException<string>(ex);
        }
    }

    public ITranscriptToolkit TranscriptToolkit { get; }
    
    public string OutputFileExtension => ".pdf";
}
