/*
 * Integer width and height with emptiness and comparison checks, a "WxH" text form and conversions
 * to a float Size and an Aspect.
 */
using System;

namespace OblaRo.Spatial
{
    public readonly struct SizeI
    {
        public SizeI(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// A zero or negative value on either axis counts as empty, so 0x100 is empty.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public Aspect Aspect => new(Width, Height);

        public Size ToSize()
        {
            return new Size(Width, Height);
        }

        /// <summary>
        /// Each axis is checked on its own against the same tolerance: 100x50 and 102x49 match with
        /// an offset of 2, but not with 1.
        /// </summary>
        public bool IsEquivalent(SizeI other, Tolerance tolerance)
        {
            return Math.Abs(Width - other.Width) <= tolerance.Amount && Math.Abs(Height - other.Height) <= tolerance.Amount;
        }

        public bool IsLargerThanOrEqual(SizeI other)
        {
            return Width >= other.Width && Height >= other.Height;
        }

        public override string ToString()
        {
            return $"{Width}x{Height}";
        }
    }
}
