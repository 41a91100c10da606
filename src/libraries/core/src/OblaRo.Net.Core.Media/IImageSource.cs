using System.IO;
using System.Threading;

namespace OblaRo.Media
{
    /// <summary>Where an image media reads its encoded image from.</summary>
    public interface IImageSource
    {
        string? Path { get; }

        Stream GetImage(IImageParameters? parameters, int maxVerticalResolution, CancellationToken token);
    }
}
