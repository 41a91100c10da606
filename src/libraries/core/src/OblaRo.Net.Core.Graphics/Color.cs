namespace OblaRo.Graphics
{
    public readonly struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        /// <summary>An opaque colour from a hue in degrees and a saturation and lightness from 0 to 1.</summary>
        public static Color FromHsl(float hueDegrees, float saturation, float lightness)
        {
            var color = Drawing.Color.FromHsl(255, (hueDegrees % 360 + 360) % 360, saturation, lightness);
            return new Color(color.A, color.R, color.G, color.B);
        }
    }
}
