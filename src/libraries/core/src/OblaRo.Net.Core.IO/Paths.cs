/*
 * Locates files bundled in an assets folder under the application's base directory. Font lookups
 * build a file name from the requested variant and resolve it through GetAssetPath.
 */
using System;
using System.IO;

namespace OblaRo.IO
{
    public enum FontVariant
    {
        Regular,
        Bold,
        Italic,
        BoldItalic
    }

    public class FontInfo
    {
        public FontInfo(string path)
        {
            Path = path;
        }

        /// <summary>The font file.</summary>
        public string Path { get; }
    }

    public interface IPaths
    {
        FontInfo GetDefaultFont(FontVariant variant);

        FontInfo GetSansCondensedFont(FontVariant variant);

        /// <summary>The absolute path of a bundled asset.</summary>
        string GetAssetPath(string fileName);
    }

    /// <summary>Hands out the files of the assets folder that ships beside the library.</summary>
    public class Paths : IPaths
    {
        /// <summary>
        /// Fixed when the object is created.
        /// </summary>
        private readonly string _assetsFolder = Path.Combine(AppContext.BaseDirectory, "assets");

        public FontInfo GetDefaultFont(FontVariant variant)
        {
            // The default family's files use these suffixes, with It for italic. Any value outside
            // the enum falls back to Regular.
            var style = variant switch
            {
                FontVariant.Bold => "Bold",
                FontVariant.Italic => "It",
                FontVariant.BoldItalic => "BoldIt",
                _ => "Regular"
            };
            return new FontInfo(GetAssetPath(Path.Combine("fonts", $"SourceSansPro-{style}.ttf")));
        }

        public FontInfo GetSansCondensedFont(FontVariant variant)
        {
            // Here the enum name itself is the suffix, so BoldItalic gives a file ending in
            // -BoldItalic.ttf.
            return new FontInfo(GetAssetPath(Path.Combine("fonts", $"LiberationSansNarrow-{variant}.ttf")));
        }

        public string GetAssetPath(string fileName)
        {
            // Path.Combine returns fileName unchanged when it is rooted, so an absolute name skips
            // the assets folder.
            return Path.Combine(_assetsFolder, fileName);
        }
    }
}
