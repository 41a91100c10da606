// Stand-in for QuestPDF, which no package registry here serves.
using SkiaSharp;

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        private static readonly List<SKTypeface> registeredFaces = new();
        private static readonly Dictionary<(string? Family, bool Bold), SKTypeface> resolvedFaces = new();

        public static void RegisterFont(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            var typeface = SKTypeface.FromData(SKData.CreateCopy(memory.ToArray()))
                ?? throw new ArgumentException("The stream holds no font that Skia can read.", nameof(stream));

            lock (registeredFaces)
            {
                registeredFaces.RemoveAll(face => face.FamilyName == typeface.FamilyName
                    && face.FontWeight == typeface.FontWeight && face.FontSlant == typeface.FontSlant);
                registeredFaces.Add(typeface);
                resolvedFaces.Clear();
            }
        }

        internal static SKTypeface GetTypeface(string? family, bool bold)
        {
            lock (registeredFaces)
            {
                if (resolvedFaces.TryGetValue((family, bold), out var typeface))
                    return typeface;

                var weight = bold ? (int)SKFontStyleWeight.Bold : (int)SKFontStyleWeight.Normal;
                typeface = registeredFaces
                    .Where(face => string.Equals(face.FamilyName, family, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(face => face.FontSlant == SKFontStyleSlant.Upright ? 0 : 1)
                    .ThenBy(face => Math.Abs(face.FontWeight - weight))
                    .FirstOrDefault()
                    ?? SKTypeface.FromFamilyName(family, bold ? SKFontStyle.Bold : SKFontStyle.Normal)
                    ?? SKTypeface.Default;

                return resolvedFaces[(family, bold)] = typeface;
            }
        }
    }
}
