using System.IO;
using System.Threading;
using OblaRo.Drawing;
using OblaRo.Media;
using OblaRo.Threading;

namespace OblaRo.Graphics
{
    public interface IRenderTarget
    {
        /// <summary>Writes the last rendered frame as an image.</summary>
        void EncodeAsImage(Stream destination, ImageEncoding encoding = default);
    }

    /// <summary>Draws drawing trees into a render target; each renderer has its own id for the drawings' render state.</summary>
    public abstract class Renderer
    {
        private static int _lastRendererId;

        protected Renderer(IRenderTarget target, IDispatcher dispatcher)
        {
            Target = target;
            Dispatcher = dispatcher;
        }

        public int RendererId { get; } = Interlocked.Increment(ref _lastRendererId);

        public IDispatcher Dispatcher { get; }

        public IRenderTarget Target { get; }

        public abstract void Render(ICanvas canvas);

        public abstract void Render(IDrawing drawing, ICanvasContext ctx);
    }
}
