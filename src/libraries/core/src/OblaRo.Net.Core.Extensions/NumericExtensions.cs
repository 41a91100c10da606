/*
 * Small numeric helpers: rounding to int, inclusive range checks, tolerance-based equality, guard
 * checks that throw argument exceptions, and digit counting.
 */
using System;
using OblaRo.Spatial;

namespace OblaRo.Extensions
{
    public static class NumericExtensions
    {
        private const float DefaultTolerance = 0.0001f;

        public static int ToInt32(this float value)
        {
            // MathF.Round defaults to rounding halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return (int)MathF.Round(value);
        }

        /// <summary>Whether the value lies in [min, max]; given a name, a value outside throws instead.</summary>
        public static bool IsBetween<T>(this T value, T min, T max, string? name = null) where T : IComparable<T>
        {
            // Both ends are inclusive, so a value equal to min or max counts as inside.
            var inside = value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
            if (!inside && name is not null)
            {
                throw new ArgumentOutOfRangeException(name, value, $"Must be between {min} and {max}.");
            }
            return inside;
        }

        public static bool IsEquivalentToZero(this float value, Tolerance? tolerance = null)
        {
            // With no tolerance given, a value within 0.0001 of zero counts as zero.
            return value.IsEquivalent(0, tolerance ?? Tolerance.Offset(DefaultTolerance));
        }

        public static bool IsEquivalent(this float value, float other, Tolerance tolerance)
        {
            // The check is inclusive: a difference exactly equal to the tolerance amount still
            // counts as equivalent.
            return MathF.Abs(value - other) <= tolerance.Amount;
        }

        public static void IsGreaterThanAndNotEquivalent(this int value, int other)
        {
            if (value <= other)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"Must be greater than {other}.");
            }
        }

        public static void AreEqual(this int value, int expected, string name)
        {
            if (value != expected)
            {
                throw new ArgumentException($"{name} is {value}, expected {expected}.", name);
            }
        }

        public static bool IsOdd(this int value)
        {
            // Compares against non-zero so that negative odd values, whose remainder is -1, also
            // count as odd.
            return value % 2 != 0;
        }

        public static int CountDigits(this int value)
        {
            // Widens to long before Abs because Math.Abs(int.MinValue) would overflow. The sign is
            // not counted, so int.MinValue gives 10 and 0 gives 1.
            return Math.Abs((long)value).ToString().Length;
        }
    }
}
