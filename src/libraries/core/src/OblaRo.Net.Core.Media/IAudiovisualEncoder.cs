using OblaRo.Threading;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    public interface IAudiovisualEncoder
    {
        /// <summary>Encodes the numbered image frames matching <paramref name="framesPattern"/> (e.g. "%09d.png") into a video file.</summary>
        Task EncodeFramesToVideo(string framesPattern, string outputPath, EncodingParameters parameters, IExecutionStatus status);
    }
}
