/*
 * Two ways to render a designation scene's lines over a time range. Write produces one output
 * file, while WriteFrames writes frames at the given rate into a folder and also takes a
 * repository to read from. Both take the same widths, resolution scale and scrolling settings.
 */
using OblaRo.Data;
using OblaRo.Models;
using OblaRo.Settings;
using OblaRo.Threading;
using System.Threading.Tasks;

namespace OblaRo.Services
{
    /// <summary>Renders a designation's transcript lines scrolling in time with the video.</summary>
    public interface ITranscriptLineRenderer
    {
        Task Write(ISceneRecord designationScene, TimeRange range, string outputPath, float fullWidth, float maxTextX, float resolutionScale, ScrollingTextSettings settings, IExecutionStatus status);

        Task WriteFrames(ISceneRecord designationScene, TimeRange range, string folderPath, float fullWidth, float maxTextX, float resolutionScale, float fps, ScrollingTextSettings settings, IRepositoryReadContext repo, IExecutionStatus status);
    }
}
