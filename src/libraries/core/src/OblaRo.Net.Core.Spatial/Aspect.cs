/*
 * Width divided by height, held as one float and compared within a tolerance.
 */
using System;

namespace OblaRo.Spatial
{
    /// <summary>The ratio of a width to a height.</summary>
    public readonly struct Aspect
    {
        public Aspect(float width, float height)
        {
            // Float division does not throw, so a zero height yields infinity or NaN.
            Ratio = width / height;
        }

        public float Ratio { get; }

        public bool IsEquivalent(Aspect other, Tolerance tolerance)
        {
            return MathF.Abs(Ratio - other.Ratio) <= tolerance.Amount;
        }
    }
}
