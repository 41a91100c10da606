// Stand-in for QuestPDF, which no package registry here serves.
using SkiaSharp;

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        private static readonly List<SKTypeface> RegisteredTypefaces = new();

        /// <summary>Registers a font face under its own family name, weight and slant.</summary>
        public static void RegisterFont(Stream stream)
        {
            var typeface = SKTypeface.FromStream(stream) ?? throw new ArgumentException("The stream holds no font.", nameof(stream));
            lock (RegisteredTypefaces)
            {
                RegisteredTypefaces.Add(typeface);
            }
        }
    }
}
