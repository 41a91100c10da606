using OblaRo.Media;

namespace OblaRo.Drawing
{
    public abstract class Brush
    {
        /// <summary>The brush's dominant solid colour; null when it has none.</summary>
        public Color? PredominantColor { get; set; }

        public Brush Clone(bool deep)
        {
            return (Brush)MemberwiseClone();
        }
    }

    public class ColorBrush : Brush
    {
    }

    public class SolidColorBrush : ColorBrush
    {
        public Color Color
        {
            get => PredominantColor ?? default;
            set => PredominantColor = value;
        }
    }

    /// <summary>Fills a drawing with the visible part of an image.</summary>
    public class MediaBrush : Brush
    {
        public IImageMedia? Media { get; set; }

        public Viewport? Viewport { get; set; }

        /// <summary>Clockwise rotation of the media, in degrees.</summary>
        public float Rotation { get; set; }
    }

    public class Viewport
    {
        /// <summary>The whole media, in viewport units.</summary>
        public Spatial.Size FullSize { get; set; }

        /// <summary>The visible part, in viewport units.</summary>
        public Spatial.Extent Bounds { get; set; }
    }
}
