using System.Collections.Generic;
using OblaRo.Spatial;

namespace OblaRo.Drawing
{
    /// <summary>A node of the drawing tree as a renderer sees it.</summary>
    public interface IDrawing
    {
        /// <summary>Whether the renderer drew the drawing's current state already.</summary>
        bool IsRenderValid(int rendererId);

        void ValidateRender(int rendererId);

        bool IsLayoutValid();

        void ValidateLayout();

        void InvalidateLayout();

        DrawingTransforms LayoutTransform { get; }

        IEnumerable<IDrawing> Children { get; }

        Shape Shape { get; }
    }

    public interface ICanvas : IDrawing
    {
        ICanvasContext CanvasContext { get; }
    }

    public interface ICanvasContext
    {
        /// <summary>The size in pixels that the canvas is rendered at.</summary>
        SizeI Resolution { get; }
    }

    public class CanvasContext : ICanvasContext
    {
        public SizeI Resolution { get; set; }
    }
}
