/*
 * Enumerations for blend modes, stroke joints and font weights. TextWeight uses numeric weights
 * from 100 to 950, so weights order and compare by number.
 */
namespace OblaRo.Drawing
{
    public enum BlendMode
    {
        /// <summary>
        /// The default value is 0; CanvasDrawing.IsBlended treats any other mode as blended.
        /// </summary>
        Normal,
        Clear,
        Plus,
        Screen,
        Lighten,
        Exclusion,
        HardLight,
        Darken,
        Difference,
        ColorBurn,
        Overlay,
        Multiply,
        Modulate,
        ColorDodge,
        SoftLight,
        Hue,
        Saturation,
        Color,
        Luminosity,
        DestinationIn,
        DestinationATop,
        DestinationOut,
        DestinationOver,
        SourceIn,
        SourceATop,
        SourceOut,
        SourceOver,
        Source,
        Destination,
        ExclusiveOr
    }

    public enum StrokeJointStyle
    {
        Miter,
        Round
    }

    /// <summary>Font weights, lightest first.</summary>
    public enum TextWeight
    {
        /// <summary>
        /// Explicit values, so a cast to int gives the numeric weight, e.g. Bold is 700.
        /// </summary>
        Thin = 100,
        UltraLight = 200,
        Light = 300,
        Normal = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        UltraBold = 800,
        Heavy = 900,
        UltraHeavy = 950
    }
}
