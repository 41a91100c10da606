/*
 * Supplies audiovisual encoders; each call creates a new FFmpegEncoder.
 */
namespace OblaRo.Media
{
    public class MediaProvider : IMediaProvider
    {
        public IAudiovisualEncoder GetAudiovisualEncoder()
        {
            return new FFmpegEncoder();
        }
    }
}
