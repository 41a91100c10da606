/*
 * Float rectangles stored as left, top, width and height, with derived edges, centre, size and
 * aspect. A rectangle whose width or height is zero or negative counts as empty: it overlaps
 * nothing, and GetBounds skips it. Instances are immutable, so Expand and Scale return new
 * rectangles. ExtentI holds only an integer size.
 */
using System;
using System.Collections.Generic;

namespace OblaRo.Spatial
{
    /// <summary>A rectangle: its top-left corner and its size.</summary>
    public readonly struct Extent
    {
        public Extent(float x, float y, float width, float height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public Extent(Point origin, Size size) : this(origin.X, origin.Y, size.Width, size.Height)
        {
        }

        public float Left { get; }

        public float Top { get; }

        public float Width { get; }

        public float Height { get; }

        public float Right => Left + Width;

        public float Bottom => Top + Height;

        public Point TopLeft => new(Left, Top);

        public Point Center => new(Left + Width / 2, Top + Height / 2);

        public Size Size => new(Width, Height);

        public Aspect Aspect => new(Width, Height);

        /// <summary>
        /// Width 5 and height 0 is empty, and so is any negative width or height.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;

        /// <summary>
        /// The comparisons are strict, so rectangles that only share an edge do not overlap: 0,0
        /// 10x10 and 10,0 5x5 give false.
        /// </summary>
        public bool IsOverlapping(Extent other, OverlapCriteria criteria = OverlapCriteria.Area)
        {
            return !IsEmpty && !other.IsEmpty
                && Left < other.Right && other.Left < Right
                && Top < other.Bottom && other.Top < Bottom;
        }

        public bool IsEquivalent(Extent other)
        {
            // Each of the four values may differ by at most this amount.
            const float tolerance = 0.0001f;
            return MathF.Abs(Left - other.Left) <= tolerance && MathF.Abs(Top - other.Top) <= tolerance
                && MathF.Abs(Width - other.Width) <= tolerance && MathF.Abs(Height - other.Height) <= tolerance;
        }

        /// <summary>The smallest rectangle holding every non-empty extent; empty when there is none.</summary>
        public static Extent GetBounds(IEnumerable<Extent> extents)
        {
            // Starts as an inverted box, so the first non-empty extent sets all four edges.
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (var extent in extents)
            {
                // Empty extents never widen the bounds.
                if (extent.IsEmpty)
                {
                    continue;
                }
                left = MathF.Min(left, extent.Left);
                top = MathF.Min(top, extent.Top);
                right = MathF.Max(right, extent.Right);
                bottom = MathF.Max(bottom, extent.Bottom);
            }
            // With no non-empty extent, left stays at MaxValue and right at MinValue, so left >
            // right and the default empty extent is returned. For example, 0,0 2x2 with 5,1 1x3
            // gives 0,0 6x4.
            return left > right ? default : new Extent(left, top, right - left, bottom - top);
        }

        /// <summary>The four corners, clockwise from the top left.</summary>
        public IEnumerable<Point> ToPoints()
        {
            yield return new Point(Left, Top);
            yield return new Point(Right, Top);
            yield return new Point(Right, Bottom);
            yield return new Point(Left, Bottom);
        }

        /// <summary>
        /// Pushes each side outward by its own thickness: 10,10 4x4 with 1 on every side gives 9,9
        /// 6x6.
        /// </summary>
        public Extent Expand(Thickness thickness)
        {
            return new Extent(Left - thickness.Left, Top - thickness.Top,
                Width + thickness.Left + thickness.Right, Height + thickness.Top + thickness.Bottom);
        }

        public Extent Scale(float factor)
        {
            return Scale(factor, factor);
        }

        public Extent Scale(Vector factor)
        {
            return Scale(factor.X, factor.Y);
        }

        /// <summary>Multiplies position and size.</summary>
        public Extent Scale(float scaleX, float scaleY)
        {
            // Scales about the coordinate origin, so the position moves as well: 2,3 4x5 scaled by
            // 2 gives 4,6 8x10.
            return new Extent(Left * scaleX, Top * scaleY, Width * scaleX, Height * scaleY);
        }

        public override string ToString()
        {
            // For example "2,3 4x5".
            return $"{Left},{Top} {Width}x{Height}";
        }
    }

    public readonly struct ExtentI
    {
        public ExtentI(SizeI size)
        {
            Size = size;
        }

        public SizeI Size { get; }
    }
}
