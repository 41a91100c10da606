using System;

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
            var hue = (hueDegrees % 360 + 360) % 360;
            var chroma = (1 - MathF.Abs(2 * lightness - 1)) * saturation;
            var x = chroma * (1 - MathF.Abs(hue / 60 % 2 - 1));
            var m = lightness - chroma / 2;
            var (r, g, b) = hue switch
            {
                < 60 => (chroma, x, 0f),
                < 120 => (x, chroma, 0f),
                < 180 => (0f, chroma, x),
                < 240 => (0f, x, chroma),
                < 300 => (x, 0f, chroma),
                _ => (chroma, 0f, x)
            };
            return new Color(255, ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        private static byte ToByte(float value)
        {
            return (byte)MathF.Round(Math.Clamp(value, 0, 1) * 255);
        }
    }
}
