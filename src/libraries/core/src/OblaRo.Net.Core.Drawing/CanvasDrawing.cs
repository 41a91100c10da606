/*
 * A node in a tree of drawings, holding a shape, a style, a z-order, an optional layout, a
 * transform to its parent and its children. Setting Shape, Style, IsVisible, ZIndex or ToParent,
 * or adding a child, bumps a version counter on the drawing and on every ancestor. Each renderer
 * records, by its id, the version it last drew, so IsRenderValid stays false until that renderer
 * calls ValidateRender again. Layout validity is a separate flag that callers set and clear.
 * TextDrawing and Canvas specialise the node for text and for the root of the tree.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OblaRo.Collections;
using OblaRo.Spatial;

namespace OblaRo.Drawing
{
    /// <summary>A drawing of the canvas tree: a shape with its style, placed in its parent by its transforms.</summary>
    public class CanvasDrawing : IDrawing
    {
        /// <summary>
        /// Renderer id mapped to the value of _version when that renderer last called
        /// ValidateRender; each renderer is tracked on its own.
        /// </summary>
        private readonly Dictionary<int, int> _renderedVersions = new();
        private int _version;
        /// <summary>
        /// Starts false, so a new drawing counts as needing layout.
        /// </summary>
        private bool _isLayoutValid;
        private bool _isVisible = true;
        private Shape _shape = new Rectangle();
        private Style _style = new FilledStyle();
        private int _zIndex;

        public CanvasDrawing()
        {
            Children = new DrawingCollection(this);
            Transforms = new DrawingTransforms(this);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => Change(ref _isVisible, value);
        }

        public Shape Shape
        {
            get => _shape;
            set => Change(ref _shape, value);
        }

        public Style Style
        {
            get => _style;
            set => Change(ref _style, value);
        }

        public int ZIndex
        {
            get => _zIndex;
            set => Change(ref _zIndex, value);
        }

        /// <summary>
        /// Setting Layout does not change the render version.
        /// </summary>
        public Layout? Layout { get; set; }

        public DrawingTransforms Transforms { get; }

        public CanvasDrawing? Parent { get; private set; }

        public DrawingCollection Children { get; }

        /// <summary>The shape's bounds in the parent's coordinates.</summary>
        public Extent Bounds
        {
            get
            {
                // For example, a 10 by 20 shape at the origin whose ToParent moves points by (5,
                // 5) gives bounds at (5, 5) of size 10 by 20.
                var bounds = Shape.Bounds;
                // An empty shape's bounds are returned without transforming them.
                if (bounds.IsEmpty)
                {
                    return bounds;
                }
                // Every point of the extent is transformed and the min and max are taken, so a
                // rotated or skewed shape gets the axis-aligned box that encloses it.
                var corners = bounds.ToPoints().Select(Transforms.ToParent.Transform).ToList();
                float left = corners.Min(p => p.X), top = corners.Min(p => p.Y);
                return new Extent(left, top, corners.Max(p => p.X) - left, corners.Max(p => p.Y) - top);
            }
        }

        public Brush? GetFill()
        {
            // Null when the style is not a FilledStyle or has no fill.
            return (Style as FilledStyle)?.Fill;
        }

        public bool IsBlended()
        {
            return Style.BlendMode != BlendMode.Normal;
        }

        /// <summary>Marks this drawing and its ancestors as changed, so every renderer draws them again.</summary>
        internal void InvalidateRender()
        {
            // Walks up through every parent, so a change deep in the tree makes each ancestor
            // stale for all renderers.
            for (var drawing = this; drawing is not null; drawing = drawing.Parent)
            {
                drawing._version++;
            }
        }

        public bool IsRenderValid(int rendererId)
        {
            // False for a renderer id that has never validated this drawing.
            return _renderedVersions.TryGetValue(rendererId, out var version) && version == _version;
        }

        public void ValidateRender(int rendererId)
        {
            // Call this after drawing, so the current version counts as drawn for that renderer.
            _renderedVersions[rendererId] = _version;
        }

        public bool IsLayoutValid()
        {
            return _isLayoutValid;
        }

        public void ValidateLayout()
        {
            _isLayoutValid = true;
        }

        public void InvalidateLayout()
        {
            _isLayoutValid = false;
        }

        DrawingTransforms IDrawing.LayoutTransform => Transforms;

        IEnumerable<IDrawing> IDrawing.Children => Children;

        /// <summary>
        /// The version is bumped even when the new value equals the old one.
        /// </summary>
        private void Change<T>(ref T field, T value)
        {
            field = value;
            InvalidateRender();
        }

        public class DrawingCollection : IEnumerable<CanvasDrawing>
        {
            private readonly CanvasDrawing _owner;
            private readonly List<CanvasDrawing> _items = new();

            internal DrawingCollection(CanvasDrawing owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Each call copies the children into a new array.
            /// </summary>
            public IReadOnlyArray<CanvasDrawing> ReadOnly => _items.ToReadOnly();

            public void Add(CanvasDrawing drawing)
            {
                // The parent is set before the owner is invalidated, so later changes to the child
                // also reach this owner's version.
                drawing.Parent = _owner;
                _items.Add(drawing);
                _owner.InvalidateRender();
            }

            public IEnumerator<CanvasDrawing> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public abstract class Layout
    {
    }

    /// <summary>Places a drawing at a fixed offset.</summary>
    public class PositionedLayout : Layout
    {
        public float X { get; set; }

        public float Y { get; set; }
    }

    public class DrawingTransforms
    {
        private readonly CanvasDrawing _owner;
        /// <summary>
        /// Starts as identity: the drawing's coordinates equal its parent's.
        /// </summary>
        private Matrix _toParent = Matrix.Identity;

        internal DrawingTransforms(CanvasDrawing owner)
        {
            _owner = owner;
        }

        /// <summary>From the drawing's coordinates to its parent's.</summary>
        public Matrix ToParent
        {
            get => _toParent;
            set
            {
                _toParent = value;
                _owner.InvalidateRender();
            }
        }

        public ResolutionTransform ToResolution { get; } = new();

        public Matrix ToMatrix()
        {
            return ToParent;
        }
    }

    /// <summary>From drawing units to pixels.</summary>
    public class ResolutionTransform
    {
        /// <summary>
        /// Changing Scale does not bump the render version.
        /// </summary>
        public Vector Scale { get; set; } = new(1);
    }

    public class TextDrawing : CanvasDrawing
    {
        public TextDrawing()
        {
            // Installs a TextStyle so that the cast in the Style getter holds; the base setter
            // bumps the version.
            Style = new TextStyle();
        }

        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// The base Style must stay a TextStyle; assigning another style through a CanvasDrawing
        /// reference makes this getter throw InvalidCastException.
        /// </summary>
        public new TextStyle Style
        {
            get => (TextStyle)base.Style;
            set => base.Style = value;
        }

        /// <summary>The canvas at the root of the drawing's tree, if any.</summary>
        public Canvas? Canvas
        {
            get
            {
                // Stops at the nearest Canvas ancestor; text whose root is a plain CanvasDrawing,
                // like the label in the example program, gets null.
                CanvasDrawing? drawing = Parent;
                // The type is written in full because this property's own name, Canvas, would
                // otherwise be meant.
                while (drawing is not null and not OblaRo.Drawing.Canvas)
                {
                    drawing = drawing.Parent;
                }
                return drawing as OblaRo.Drawing.Canvas;
            }
        }
    }

    /// <summary>The root drawing of a tree, rendered at its context's resolution.</summary>
    public class Canvas : CanvasDrawing, ICanvas
    {
        public Canvas(ICanvasContext canvasContext)
        {
            CanvasContext = canvasContext;
        }

        public ICanvasContext CanvasContext { get; }
    }
}
