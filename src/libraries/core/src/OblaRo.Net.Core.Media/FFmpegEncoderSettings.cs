namespace OblaRo.Media
{
    public class FFmpegEncoderSettings
    {
        public EncodingParameters EncodingParameters { get; set; } = new();

        /// <summary>H.264 in yuv420p (playable everywhere) at a constant rate factor of 23, NTSC frame rate.</summary>
        public void SetDefaults()
        {
            EncodingParameters = new EncodingParameters
            {
                VideoCodec = "libx264",
                PixelFormat = "yuv420p",
                ConstantRateFactor = 23,
                VideoFramesPerSecond = FrameRates.Ntsc,
            };
        }
    }
}
