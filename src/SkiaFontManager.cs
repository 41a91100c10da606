/*
 * Loads a regular and a condensed sans font family, four styles each, registering every file with
 * both QuestPDF and Skia, and keeps the Skia typefaces in static properties. RegisterDefaultFonts
 * must run before those properties or the two named families in GetTypeface are used, since until
 * then they are null. A lock and a flag make the registration run at most once per process. Any
 * other family name is looked up through Skia by name.
 */
using SkiaSharp;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Media;

namespace OblaRo;

public static class SkiaFontManager {

	public static void RegisterDefaultFonts( IPaths paths )
	{
		// The lock covers both the flag check and the registration, so concurrent first callers
		// cannot register the fonts twice.
		using var funcLock = TimedLocker.Lock( _lock );

		if (!_hasRegisteredFont)
		{
			// The flag is set before loading, so if any RegisterFont call throws, later calls do
			// not retry and the remaining properties stay null.
			_hasRegisteredFont = true;
			SourceSansPro = RegisterFont( paths.GetDefaultFont(FontVariant.Regular).Path );
			SourceSansProBold = RegisterFont( paths.GetDefaultFont(FontVariant.Bold).Path );
			SourceSansProItalic = RegisterFont( paths.GetDefaultFont(FontVariant.Italic).Path );
			SourceSansProBoldItalic = RegisterFont( paths.GetDefaultFont(FontVariant.BoldItalic).Path );
			ArialNarrow = RegisterFont( paths.GetSansCondensedFont(FontVariant.Regular).Path );
			ArialNarrowBold = RegisterFont( paths.GetSansCondensedFont(FontVariant.Bold).Path );
			ArialNarrowItalic = RegisterFont( paths.GetSansCondensedFont(FontVariant.Italic).Path );
			ArialNarrowBoldItalic = RegisterFont( paths.GetSansCondensedFont(FontVariant.BoldItalic).Path );
		}
	}

	/// <summary>
	/// Family names are compared exactly and case-sensitively; only these two strings return the
	/// preloaded typefaces.
	/// </summary>
	public static SKTypeface GetTypeface(string familyName, TextWeight weight = TextWeight.Normal, bool isItalic = false) {
		if (familyName == "Source Sans Pro")
			return GetSourceSansPro( weight, isItalic );
		if (familyName == "Arial Narrow")
			return GetArialNarrow( weight, isItalic );

		var skWeight = weight.ToSKFontWeight();
		var skSlant = isItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
		var family = SKTypeface.FromFamilyName( familyName, skWeight, SKFontStyleWidth.Normal, skSlant );
		return family;
	}

	private static SKTypeface GetArialNarrow( TextWeight weight = TextWeight.Normal, bool isItalic = false )
	{
		// Any weight above Normal is treated as bold, and lighter weights fall back to the regular
		// face.
		var isBold = weight > TextWeight.Normal;
		if (isBold && !isItalic)
			return ArialNarrowBold;
		else if (!isBold && isItalic)
			return ArialNarrowItalic;
		else if (isBold && isItalic)
			return ArialNarrowBoldItalic;
		else
			return ArialNarrow;
	}

	private static SKTypeface GetSourceSansPro( TextWeight weight = TextWeight.Normal, bool isItalic = false )
	{
		var isBold = weight > TextWeight.Normal;
		if (isBold && !isItalic)
			return SourceSansProBold;
		else if (!isBold && isItalic)
			return SourceSansProItalic;
		else if (isBold && isItalic)
			return SourceSansProBoldItalic;
		else
			return SourceSansPro;
	}

	/// <summary>
	/// The same file feeds QuestPDF through a stream for PDF output and Skia by path for on-screen
	/// rendering.
	/// </summary>
	private static SKTypeface RegisterFont( string path )
	{
		using var fontStream = File.OpenRead( path );
		QuestPDF.Drawing.FontManager.RegisterFont( fontStream );
		return SKTypeface.FromFile( path );
	}

	private static bool _hasRegisteredFont = false;
	private static readonly object _lock = new();

	public static SKTypeface SourceSansPro { get; private set; }	=null!;
	public static SKTypeface SourceSansProBold { get; private set; } = null!;
	public static SKTypeface SourceSansProItalic { get; private set; } = null!;
	public static SKTypeface SourceSansProBoldItalic { get; private set; } = null!;
	public static SKTypeface ArialNarrow { get; private set; } = null!;
	public static SKTypeface ArialNarrowBold { get; private set; } = null!;
	public static SKTypeface ArialNarrowItalic { get; private set; } = null!;
	public static SKTypeface ArialNarrowBoldItalic { get; private set; } = null!;
}
