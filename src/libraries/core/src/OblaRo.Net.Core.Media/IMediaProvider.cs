/*
 * Supplies the encoder that turns numbered image frames into a video.
 */
namespace OblaRo.Media
{
    public interface IMediaProvider
    {
        IAudiovisualEncoder GetAudiovisualEncoder();
    }
}
