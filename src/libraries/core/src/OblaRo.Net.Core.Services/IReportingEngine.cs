using OblaRo.Collections;
using OblaRo.Reporting;
using OblaRo.Threading;

namespace OblaRo.Services
{
    public interface IReportingEngine
    {
        /// <summary>Writes the reports, one after the other, to the first free file name at <paramref name="outputPath"/> and returns that path.</summary>
        Task<string> Generate(IReadOnlyArray<Report> reports, string outputPath, IExecutionStatus status);

        string OutputFileExtension { get; }
    }
}
