/*
 * A frame rate kept as an exact fraction, with a culture-independent "N/D" text form.
 */
using System.Globalization;

namespace OblaRo.Media
{
    /// <summary>A frame rate as the fraction <see cref="Numerator"/> / <see cref="Denominator"/> frames per second.</summary>
    public readonly struct FrameRate
    {
        public FrameRate(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; }

        public int Denominator { get; }

        /// <summary>
        /// For example, 30000/1001 gives about 29.97.
        /// </summary>
        public float Quotient => (float)Numerator / Denominator;

        public override string ToString()
        {
            return string.Create(CultureInfo.InvariantCulture, $"{Numerator}/{Denominator}");
        }
    }

    public static class FrameRates
    {
        /// <summary>
        /// The NTSC rate, about 29.97 frames per second.
        /// </summary>
        public static readonly FrameRate Ntsc = new(30000, 1001);
    }
}
