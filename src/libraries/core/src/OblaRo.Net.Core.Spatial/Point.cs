/*
 * Immutable two-dimensional value types in float coordinates: Point for positions, Vector for
 * per-axis factors and Thickness for per-side amounts. A Point hands its transformation to the
 * Matrix it is given, and a Vector can be built by dividing one scalar by each of its components.
 */
namespace OblaRo.Spatial
{
    public readonly struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Point Origin { get; } = new(0, 0);

        public float X { get; }

        public float Y { get; }

        /// <summary>
        /// Passes itself to the matrix, so the transformation math lives in Matrix.Transform and
        /// not here.
        /// </summary>
        public Point Transform(Matrix matrix)
        {
            return matrix.Transform(this);
        }

        /// <summary>
        /// Divides both coordinates by the same value; a zero divisor follows float rules and gives
        /// infinity or NaN, not an exception.
        /// </summary>
        public static Point operator /(Point point, float divisor)
        {
            return new Point(point.X / divisor, point.Y / divisor);
        }
    }

    public readonly struct Vector
    {
        public Vector(float uniform) : this(uniform, uniform)
        {
        }

        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }

        /// <summary>
        /// Takes the reciprocal per axis when value is 1: 1 / Vector(2, 4) gives (0.5, 0.25), and a
        /// zero component gives infinity.
        /// </summary>
        public static Vector operator /(float value, Vector vector)
        {
            return new Vector(value / vector.X, value / vector.Y);
        }
    }

    /// <summary>Amounts added on each side of a rectangle.</summary>
    public readonly struct Thickness
    {
        public Thickness(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }
}
