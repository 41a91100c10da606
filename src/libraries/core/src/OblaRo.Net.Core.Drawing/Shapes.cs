/*
 * Geometry for drawings. Each shape exposes its defining points, its bounding extent and whether
 * its outline is closed, and several shapes build a Polygon outline from themselves. Box-based
 * shapes (rectangles, ellipses) store only an Extent and derive their points from it, while lines,
 * polylines and polygons hold points directly. Bounds falls back to the min/max box of Points
 * unless a subclass overrides it. Clone starts from a memberwise copy, and the point-list shapes
 * then give the clone a fresh PointCollection copied from theirs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OblaRo.Collections;
using OblaRo.Spatial;

namespace OblaRo.Drawing
{
    /// <summary>
    /// A read-only list of points. The constructor copies the given sequence into a list of its
    /// own, so later changes to that sequence do not show here.
    /// </summary>
    public class PointCollection : IReadOnlyArray<Point>
    {
        private readonly List<Point> _points;

        public PointCollection(IEnumerable<Point>? points = null)
        {
            // A null sequence gives an empty collection rather than a null list.
            _points = points?.ToList() ?? new List<Point>();
        }

        public IReadOnlyArray<Point> ReadOnly => _points.ToReadOnly();

        public int Count => _points.Count;

        public Point this[int index] => _points[index];

        public int IndexOf(Point item)
        {
            return _points.IndexOf(item);
        }

        public IEnumerator<Point> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Shape
    {
        /// <summary>The points that define the shape.</summary>
        public abstract PointCollection Points { get; }

        /// <summary>
        /// Computed from Points on every read. RectangularShape replaces it with its stored extent.
        /// </summary>
        public virtual Extent Bounds => PointBounds(Points);

        public abstract bool IsClosed { get; }

        public virtual Shape Clone(bool deep)
        {
            return (Shape)MemberwiseClone();
        }

        private static Extent PointBounds(IEnumerable<Point> points)
        {
            var list = points.ToList();
            // With no points there is nothing to span, and Min would throw on an empty list, so
            // the default Extent is returned instead.
            if (list.Count == 0)
            {
                return default;
            }
            // Width and height are max minus min. For example, points (1,5) and (4,2) give left 1,
            // top 2, width 3 and height 3.
            float left = list.Min(p => p.X), top = list.Min(p => p.Y);
            return new Extent(left, top, list.Max(p => p.X) - left, list.Max(p => p.Y) - top);
        }
    }

    /// <summary>
    /// The extent is the source of truth for box shapes. Points is rebuilt from it on every read,
    /// so each read returns a new collection.
    /// </summary>
    public abstract class RectangularShape : Shape
    {
        private Extent _bounds;

        public override Extent Bounds => _bounds;

        protected void SetBounds(Extent bounds)
        {
            _bounds = bounds;
        }

        public override PointCollection Points => new(_bounds.ToPoints());

        public override bool IsClosed => true;
    }

    public class Rectangle : RectangularShape
    {
        public Rectangle()
        {
        }

        public Rectangle(Extent bounds)
        {
            SetBounds(bounds);
        }

        public float CornerRadius { get; set; }

        /// <summary>Moves every side inwards by the amount.</summary>
        public void Inset(float amount)
        {
            // Left and top move in by the amount, and width and height shrink by twice it. For
            // example, (0,0,10,10) inset by 2 gives (2,2,6,6). A negative amount grows the box.
            SetBounds(new Extent(Bounds.Left + amount, Bounds.Top + amount, Bounds.Width - 2 * amount, Bounds.Height - 2 * amount));
        }

        /// <summary>The outline as a polygon, each rounded corner made of a quarter of the segments.</summary>
        public Polygon ToOutline(int segments)
        {
            // The radius is capped at half the shorter side so that arcs on the same side cannot
            // overlap. For example, width 10, height 6 and CornerRadius 5 give a radius of 3.
            var radius = Math.Min(CornerRadius, Math.Min(Bounds.Width, Bounds.Height) / 2);
            // A zero or negative radius falls back to the plain corners of the box.
            if (radius <= 0)
            {
                return new Polygon(Bounds.ToPoints());
            }
            // Each corner gets at least one segment. For example, segments 10 gives 2 per corner,
            // and segments 2 still gives 1.
            var perCorner = Math.Max(1, segments / 4);
            // The arc centres sit inset by the radius from each corner. The outline runs from the
            // top edge round to the right, bottom and left edges, and each corner's start angle
            // begins its quarter turn.
            var corners = new[]
            {
                (X: Bounds.Right - radius, Y: Bounds.Top + radius, Start: -90f),
                (X: Bounds.Right - radius, Y: Bounds.Bottom - radius, Start: 0f),
                (X: Bounds.Left + radius, Y: Bounds.Bottom - radius, Start: 90f),
                (X: Bounds.Left + radius, Y: Bounds.Top + radius, Start: 180f)
            };
            // Each corner adds perCorner + 1 points, including both ends of its arc, so
            // consecutive arcs are joined by a straight edge along the side. That makes 4 ×
            // (perCorner + 1) points in all.
            return new Polygon(corners.SelectMany(c => Enumerable.Range(0, perCorner + 1).Select(i =>
            {
                // Degrees are converted to radians here. With perCorner 2, the top-right corner
                // gets -90°, -45° and 0°.
                var angle = (c.Start + 90f * i / perCorner) * MathF.PI / 180;
                return new Point(c.X + radius * MathF.Cos(angle), c.Y + radius * MathF.Sin(angle));
            })));
        }
    }

    public class Ellipse : RectangularShape
    {
        public Ellipse()
        {
        }

        public Ellipse(Extent bounds)
        {
            SetBounds(bounds);
        }

        /// <summary>
        /// Samples segments points evenly around the ellipse, starting at angle 0 on the right. For
        /// example, segments 4 gives the four ends of the two axes. Zero segments gives an empty
        /// polygon.
        /// </summary>
        public Polygon ToOutline(int segments)
        {
            var center = Bounds.Center;
            return new Polygon(Enumerable.Range(0, segments).Select(i =>
            {
                var angle = 2 * MathF.PI * i / segments;
                return new Point(center.X + Bounds.Width / 2 * MathF.Cos(angle), center.Y + Bounds.Height / 2 * MathF.Sin(angle));
            }));
        }
    }

    /// <summary>A straight line from its tail to its head.</summary>
    public class Line : Shape
    {
        public Point Tail { get; set; }

        public Point Head { get; set; }

        public override PointCollection Points => new(new[] { Tail, Head });

        public override bool IsClosed => false;
    }

    public class Arrow : Line
    {
        /// <summary>The outline of a shaft as wide as the stroke, with a head three strokes wide and long, at the head.</summary>
        public Polygon ToOutline(float thickness)
        {
            // A thickness under 1 is treated as 1, so the shaft never vanishes.
            var width = Math.Max(thickness, 1);
            float dx = Head.X - Tail.X, dy = Head.Y - Tail.Y;
            var length = MathF.Sqrt(dx * dx + dy * dy);
            // A zero-length arrow has no direction to build from, so an empty polygon is returned.
            if (length == 0)
            {
                return new Polygon();
            }
            // (ux, uy) is the unit direction from tail to head, and (nx, ny) is that direction
            // turned a quarter turn, used for sideways offsets.
            float ux = dx / length, uy = dy / length, nx = -uy, ny = ux;
            // The head is capped at the arrow's length. For example, width 2 and length 4 give a
            // headLength of 4, which puts the neck on the tail.
            var headLength = Math.Min(width * 3, length);
            var neck = new Point(Head.X - ux * headLength, Head.Y - uy * headLength);
            Point Offset(Point p, float amount) => new(p.X + nx * amount, p.Y + ny * amount);
            // Seven points: the shaft's two sides at half width, the barbs 1.5 widths either side
            // of the neck (making the head three widths across), and the tip.
            return new Polygon(new[]
            {
                Offset(Tail, width / 2), Offset(neck, width / 2), Offset(neck, width * 1.5f), Head,
                Offset(neck, -width * 1.5f), Offset(neck, -width / 2), Offset(Tail, -width / 2)
            });
        }
    }

    public class Polyline : Shape
    {
        private PointCollection _points;

        public Polyline(IEnumerable<Point>? points = null)
        {
            _points = new PointCollection(points);
        }

        public override PointCollection Points => _points;

        public override bool IsClosed => false;

        public override Shape Clone(bool deep)
        {
            // A memberwise copy would share the point collection, so the clone is given its own
            // copy.
            var clone = (Polyline)base.Clone(deep);
            clone._points = new PointCollection(_points);
            return clone;
        }
    }

    public class Polygon : Shape
    {
        private PointCollection _points;

        public Polygon(IEnumerable<Point>? points = null)
        {
            _points = new PointCollection(points);
        }

        public override PointCollection Points => _points;

        public override bool IsClosed => true;

        public override Shape Clone(bool deep)
        {
            // Same as Polyline: the clone gets its own point collection rather than sharing this
            // one.
            var clone = (Polygon)base.Clone(deep);
            clone._points = new PointCollection(_points);
            return clone;
        }
    }
}
