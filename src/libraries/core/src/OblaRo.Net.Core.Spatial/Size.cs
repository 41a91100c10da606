/*
 * A float width and height that converts, with the values unchanged, to a Point or a Vector whose
 * X is Width and whose Y is Height.
 */
namespace OblaRo.Spatial
{
    public readonly struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }

        public Point ToPoint()
        {
            return new Point(Width, Height);
        }

        public Vector ToVector()
        {
            return new Vector(Width, Height);
        }
    }
}
