/*
 * An immutable ARGB colour with value equality, hex formatting and HSL-based adjustments.
 * SetLuminance converts the RGB channels to hue, saturation and lightness, replaces the lightness,
 * and rebuilds the colour through FromHsl. MultiplyOpacity changes only alpha.
 */
using System;

namespace OblaRo.Drawing
{
    public readonly struct Color : IEquatable<Color>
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

        /// <summary>"#RRGGBB" when opaque, else "#AARRGGBB".</summary>
        public string Hex => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";

        /// <summary>The HSL lightness, 0 to 1.</summary>
        public float Luminance => (Math.Max(R, Math.Max(G, B)) + Math.Min(R, Math.Min(G, B))) / 510f;

        /// <summary>The same hue and saturation at the given HSL lightness.</summary>
        public Color SetLuminance(float luminance)
        {
            float r = R / 255f, g = G / 255f, b = B / 255f;
            float max = MathF.Max(r, MathF.Max(g, b)), min = MathF.Min(r, MathF.Min(g, b));
            float delta = max - min, lightness = (max + min) / 2;
            // When all channels are equal the colour is grey, so saturation and hue are 0 and the
            // division is avoided.
            float saturation = delta == 0 ? 0 : delta / (1 - MathF.Abs(2 * lightness - 1));
            // Hue is in degrees from 0 to 360; adding 6 before % 6 keeps the red-sector hue
            // non-negative when g is less than b.
            float hue = delta == 0 ? 0
                : max == r ? 60 * (((g - b) / delta + 6) % 6)
                : max == g ? 60 * ((b - r) / delta + 2)
                : 60 * ((r - g) / delta + 4);
            // Alpha is kept, and the requested lightness is clamped to 0..1.
            return FromHsl(A, hue, saturation, Math.Clamp(luminance, 0, 1));
        }

        public Color MultiplyOpacity(float opacity)
        {
            // Opacity is clamped to 0..1 and multiplies alpha: 255 at 0.6 gives 153.
            return new Color((byte)MathF.Round(A * Math.Clamp(opacity, 0, 1)), R, G, B);
        }

        internal static Color FromHsl(byte alpha, float hue, float saturation, float lightness)
        {
            var chroma = (1 - MathF.Abs(2 * lightness - 1)) * saturation;
            var x = chroma * (1 - MathF.Abs(hue / 60 % 2 - 1));
            var m = lightness - chroma / 2;
            // Each 60-degree sector of hue sets which channel gets chroma and which gets x; 300
            // and above falls to the last arm.
            var (r, g, b) = hue switch
            {
                < 60 => (chroma, x, 0f),
                < 120 => (x, chroma, 0f),
                < 180 => (0f, chroma, x),
                < 240 => (0f, x, chroma),
                < 300 => (x, 0f, chroma),
                _ => (chroma, 0f, x)
            };
            return new Color(alpha, ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        private static byte ToByte(float value)
        {
            // Clamping keeps floating-point rounding from leaving the byte range.
            return (byte)MathF.Round(Math.Clamp(value, 0, 1) * 255);
        }

        public bool Equals(Color other)
        {
            // All four channels must match; GetHashCode combines the same four, so equal colours
            // hash alike.
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object? obj)
        {
            return obj is Color other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(A, R, G, B);
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return Hex;
        }
    }
}
