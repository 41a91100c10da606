namespace OblaRo.Media
{
    /// <summary>Video encoding options; an option left null keeps the encoder's own default.</summary>
    public class EncodingParameters
    {
        public string? VideoCodec { get; set; }

        public string? PixelFormat { get; set; }

        /// <summary>Constant rate factor: lower is better quality and larger files.</summary>
        public int? ConstantRateFactor { get; set; }

        public FrameRate? VideoFramesPerSecond { get; set; }
    }
}
