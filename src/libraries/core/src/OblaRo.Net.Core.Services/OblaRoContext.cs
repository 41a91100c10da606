/*
 * An application context and a base for services that reach it lazily. OblaRoContext creates a
 * file manager and paths, and its constructor registers default fonts from those paths. This works
 * because property initializers run before the constructor body. ServiceBase reads the Lazy only
 * when OblaRoContext is first accessed, so creating the context and its fonts is put off until a
 * service needs it.
 */
using System;
using OblaRo.IO;

namespace OblaRo.Services
{
    public interface IOblaRoContext
    {
        IFileManager FileManager { get; }

        IPaths Paths { get; }
    }

    /// <summary>The application's context: its bundled files and file handling. Creating it registers the default fonts.</summary>
    public class OblaRoContext : IOblaRoContext
    {
        public OblaRoContext()
        {
            SkiaFontManager.RegisterDefaultFonts(Paths);
        }

        public IFileManager FileManager { get; } = new FileManager();

        public IPaths Paths { get; } = new Paths();
    }

    public abstract class ServiceBase
    {
        private readonly Lazy<IOblaRoContext> _oblaRoContext;

        protected ServiceBase(Lazy<IOblaRoContext> oblaRoContext)
        {
            _oblaRoContext = oblaRoContext;
        }

        public IOblaRoContext OblaRoContext => _oblaRoContext.Value;
    }
}
