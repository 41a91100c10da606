/*
 * Holds black and white constants and an extension that keeps a colour's perceived brightness
 * between two bounds. It darkens by scaling every channel down. It lightens by bisecting how far
 * to mix each channel towards white. Alpha is never changed.
 */
using System;

namespace OblaRo.Drawing
{
    public static class Colors
    {
        public static Color Black { get; } = new(255, 0, 0, 0);

        public static Color White { get; } = new(255, 255, 255, 255);

        /// <summary>
        /// Darkens the colour until its perceived brightness is at most <paramref name="maxLightness"/>, or lightens it
        /// towards white until it is at least <paramref name="minLightness"/> (both 0 to 1).
        /// </summary>
        public static Color ConstrainPerceivedBrightness(this Color color, float maxLightness, float minLightness = 0)
        {
            // A weighted root-mean-square of the channels from 0 to 1: white gives 1 and black
            // gives 0.
            var brightness = PerceivedBrightness(color.R, color.G, color.B);
            if (brightness > maxLightness)
            {
                // Scaling all channels by one factor scales the brightness by that factor. White
                // with a maximum of 0.5 becomes 127, 127, 127 after flooring, about 0.498.
                var factor = maxLightness / brightness;
                return new Color(color.A, Scale(color.R, factor), Scale(color.G, factor), Scale(color.B, factor));
            }
            if (brightness < minLightness)
            {
                // Sixteen halvings narrow the mix towards white to about 1/65536. High starts at
                // 1, pure white, so the result always reaches the minimum when the minimum is at
                // most 1.
                float low = 0, high = 1;
                for (var i = 0; i < 16; i++)
                {
                    var mix = (low + high) / 2;
                    if (PerceivedBrightness(Mix(color.R, mix), Mix(color.G, mix), Mix(color.B, mix)) < minLightness)
                    {
                        low = mix;
                    }
                    else
                    {
                        high = mix;
                    }
                }
                return new Color(color.A, Mix(color.R, high), Mix(color.G, high), Mix(color.B, high));
            }
            // Returned unchanged when the brightness is already within the bounds; the maximum is
            // checked first.
            return color;
        }

        private static float PerceivedBrightness(byte r, byte g, byte b)
        {
            return MathF.Sqrt(0.299f * r * r + 0.587f * g * g + 0.114f * b * b) / 255;
        }

        private static byte Scale(byte channel, float factor)
        {
            // Flooring never raises a channel, so the darkened colour never exceeds the maximum.
            return (byte)MathF.Floor(channel * factor);
        }

        private static byte Mix(byte channel, float towardsWhite)
        {
            return (byte)MathF.Round(channel + (255 - channel) * towardsWhite);
        }
    }
}
