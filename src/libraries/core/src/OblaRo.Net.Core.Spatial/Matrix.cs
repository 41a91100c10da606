/*
 * 2D affine transforms held as six floats and applied to row vectors, with builders for scaling or
 * rotating about a point and an inverse. IMatrix lets a full Matrix or a scale-only matrix hand
 * over nine values in the order its comment gives. TransformationMatrix wraps a Matrix and
 * computes the inverse again on every read of Inverse.
 */
using System;

namespace OblaRo.Spatial
{
    public interface IMatrix
    {
        /// <summary>The nine values in SkiaSharp's order: scale x, skew x, translate x, skew y, scale y, translate y, perspective.</summary>
        float[] ToColumnMajorArray();
    }

    /// <summary>An affine transform: x' = x·M11 + y·M21 + OffsetX, y' = x·M12 + y·M22 + OffsetY.</summary>
    public readonly struct Matrix : IMatrix
    {
        public Matrix(float m11, float m12, float m21, float m22, float offsetX, float offsetY)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public static Matrix Identity { get; } = new(1, 0, 0, 1, 0, 0);

        public float M11 { get; }

        public float M12 { get; }

        public float M21 { get; }

        public float M22 { get; }

        public float OffsetX { get; }

        public float OffsetY { get; }

        public static Matrix CreateScaleMatrix(Vector scale, Point origin)
        {
            // Keeps the origin fixed, since offset = origin − origin·scale. Scale 2 about (10,10)
            // gives offset (−10,−10), which maps (10,10) to itself and (0,0) to (−10,−10).
            return new Matrix(scale.X, 0, 0, scale.Y, origin.X - origin.X * scale.X, origin.Y - origin.Y * scale.Y);
        }

        public static Matrix CreateRotationMatrix(float degrees, Point center)
        {
            // MathF works in radians.
            var radians = degrees * MathF.PI / 180;
            var cos = MathF.Cos(radians);
            var sin = MathF.Sin(radians);
            // The offsets move the centre to zero, rotate, then move back. For example, 90° about
            // (1,0) gives cos ≈ 0, sin ≈ 1 and offset (1,−1), so (2,0) maps to about (1,1).
            return new Matrix(cos, sin, -sin, cos,
                center.X - center.X * cos + center.Y * sin,
                center.Y - center.X * sin - center.Y * cos);
        }

        public Point Transform(Point point)
        {
            return new Point(point.X * M11 + point.Y * M21 + OffsetX, point.X * M12 + point.Y * M22 + OffsetY);
        }

        internal Matrix Invert()
        {
            // Only the 2x2 linear part decides whether an inverse exists.
            var determinant = M11 * M22 - M12 * M21;
            // Only an exact zero throws; a tiny determinant still divides and gives very large
            // values.
            if (determinant == 0)
            {
                throw new InvalidOperationException("The matrix cannot be inverted.");
            }
            // The inverse of the 2x2 part, with the offset carried back through it so that
            // Transform with the result undoes the original.
            return new Matrix(M22 / determinant, -M12 / determinant, -M21 / determinant, M11 / determinant,
                (M21 * OffsetY - M22 * OffsetX) / determinant, (M12 * OffsetX - M11 * OffsetY) / determinant);
        }

        public float[] ToColumnMajorArray()
        {
            // The linear terms and offsets fill the first two groups of three, then the fixed
            // perspective row 0, 0, 1 follows.
            return new[] { M11, M21, OffsetX, M12, M22, OffsetY, 0, 0, 1 };
        }
    }

    /// <summary>A transform with its inverse.</summary>
    public class TransformationMatrix
    {
        public TransformationMatrix(Matrix matrix)
        {
            Matrix = matrix;
        }

        public Matrix Matrix { get; }

        /// <summary>
        /// Computed again on every read; throws InvalidOperationException when the determinant is
        /// zero.
        /// </summary>
        public IMatrix Inverse => Matrix.Invert();

        /// <summary>How much the transform stretches lengths along the y axis.</summary>
        internal float VerticalScale => MathF.Sqrt(Matrix.M21 * Matrix.M21 + Matrix.M22 * Matrix.M22);
    }

    public readonly struct ScaleTranslateMatrix : IMatrix
    {
        public ScaleTranslateMatrix(Vector scale)
        {
            Scale = scale;
        }

        public Vector Scale { get; }

        public float[] ToColumnMajorArray()
        {
            // Scale on the diagonal, with zero skew and zero offsets.
            return new[] { Scale.X, 0, 0, 0, Scale.Y, 0, 0, 0, 1f };
        }
    }
}
