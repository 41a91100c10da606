/*
 * Repeats the Skia mappings of SkiaExtensions for the OblaRo.Graphics types: stroke joins and
 * caps, pixel format, text weight, rounded rectangles, colours and blend modes. Each method is a
 * pure conversion that builds a new Skia value from its argument, and the namespace aliases keep
 * these Graphics types apart from the same-named types used elsewhere. Unmapped enum values fall
 * back to a default rather than failing: Miter joins, Square caps, Unknown colour type, Normal
 * weight and SrcOver blending.
 */
using OblaRo.Media;
using OblaRo.Spatial;
using SkiaSharp;
using OblaRo.Graphics;
using Geometry = OblaRo.Graphics.Geometry;
using Text = OblaRo.Graphics.Text;

namespace OblaRo.Extensions
{
  public static class SkiaGraphicsExtensions
  {
    #region Paint

    /// <summary>
    /// Round gives a round join; every other style gives a miter join.
    /// </summary>
    public static SKStrokeJoin ToSKStrokeJoin ( this Graphics.StrokeJointStyle s )
    {
      return s == Graphics.StrokeJointStyle.Round ? SKStrokeJoin.Round : SKStrokeJoin.Miter;
    }

    /// <summary>
    /// Round gives a round cap; every other style gives a square cap.
    /// </summary>
    public static SKStrokeCap ToSKStrokeCap ( this Graphics.StrokeJointStyle s )
    {
      return s == Graphics.StrokeJointStyle.Round ? SKStrokeCap.Round : SKStrokeCap.Square;
    }

    public static SKColorType ToSKColorType ( this ImagePixelFormat f )
    {
      // Only Argb maps to a Skia colour type; other formats yield Unknown.
      return f == ImagePixelFormat.Argb ? SKColorType.Rgba8888 : SKColorType.Unknown;
    }

    public static SKFontStyleWeight ToSKFontWeight ( this Text.TextWeight w )
    {
      switch ( w )
      {
        case Text.TextWeight.Thin:       return SKFontStyleWeight.Thin;
        case Text.TextWeight.UltraLight: return SKFontStyleWeight.ExtraLight;
        case Text.TextWeight.Light:      return SKFontStyleWeight.Light;
        case Text.TextWeight.Normal:     return SKFontStyleWeight.Normal;
        case Text.TextWeight.Medium:     return SKFontStyleWeight.Medium;
        case Text.TextWeight.SemiBold:   return SKFontStyleWeight.SemiBold;
        case Text.TextWeight.Bold:       return SKFontStyleWeight.Bold;
        case Text.TextWeight.UltraBold:  return SKFontStyleWeight.ExtraBold;
        case Text.TextWeight.Heavy:      return SKFontStyleWeight.Black;
        case Text.TextWeight.UltraHeavy: return SKFontStyleWeight.ExtraBlack;
        // Weights not listed fall back to Normal.
        default:                         return SKFontStyleWeight.Normal;
      }
    }

    #endregion

    #region Misc conversions

    public static SKRoundRect ToSKRoundRect ( this Geometry.IRectangular rect, Size cornerRadius )
    {
      // The corner radii come from the size's width and height, applied to every corner of the
      // bounds.
      return new SKRoundRect ( rect.Bounds.ToSKRect (), cornerRadius.Width, cornerRadius.Height );
    }

    public static SKRoundRect ToSKRoundRect ( this Geometry.IRectangular rect, float radiusX, float radiusY )
    {
      return new SKRoundRect ( rect.Bounds.ToSKRect (), radiusX, radiusY );
    }

    public static SKColor ToSKColor ( this Graphics.Color color )
    {
      // Reorders the channels into Skia's argument order of red, green, blue and then alpha.
      return new SKColor ( color.R, color.G, color.B, color.A );
    }

    public static SKColor? ToSKColor ( this Graphics.Color? color )
    {
      // A null colour maps to null.
      return color.HasValue ? color.Value.ToSKColor () : null;
    }

    public static SKBlendMode ToSKBlendMode ( this Graphics.BlendMode b )
    {
      switch ( b )
      {
        case Graphics.BlendMode.Clear: return SKBlendMode.Clear;
        case Graphics.BlendMode.Plus: return SKBlendMode.Plus;
        case Graphics.BlendMode.Screen: return SKBlendMode.Screen;
        case Graphics.BlendMode.Lighten: return SKBlendMode.Lighten;
        case Graphics.BlendMode.Exclusion: return SKBlendMode.Exclusion;
        case Graphics.BlendMode.HardLight: return SKBlendMode.HardLight;
        case Graphics.BlendMode.Darken: return SKBlendMode.Darken;
        case Graphics.BlendMode.Difference: return SKBlendMode.Difference;
        case Graphics.BlendMode.ColorBurn: return SKBlendMode.ColorBurn;
        case Graphics.BlendMode.Overlay: return SKBlendMode.Overlay;
        case Graphics.BlendMode.Multiply: return SKBlendMode.Multiply;
        case Graphics.BlendMode.Modulate: return SKBlendMode.Modulate;
        case Graphics.BlendMode.ColorDodge: return SKBlendMode.ColorDodge;
        case Graphics.BlendMode.SoftLight: return SKBlendMode.SoftLight;
        case Graphics.BlendMode.Hue: return SKBlendMode.Hue;
        case Graphics.BlendMode.Saturation: return SKBlendMode.Saturation;
        case Graphics.BlendMode.Color: return SKBlendMode.Color;
        case Graphics.BlendMode.Luminosity: return SKBlendMode.Luminosity;
        case Graphics.BlendMode.DestinationIn: return SKBlendMode.DstIn;
        case Graphics.BlendMode.DestinationATop: return SKBlendMode.DstATop;
        case Graphics.BlendMode.DestinationOut: return SKBlendMode.DstOut;
        case Graphics.BlendMode.DestinationOver: return SKBlendMode.DstOver;
        case Graphics.BlendMode.SourceIn: return SKBlendMode.SrcIn;
        case Graphics.BlendMode.SourceATop: return SKBlendMode.SrcATop;
        case Graphics.BlendMode.SourceOut: return SKBlendMode.SrcOut;
        case Graphics.BlendMode.SourceOver: return SKBlendMode.SrcOver;
        case Graphics.BlendMode.Source: return SKBlendMode.Src;
        case Graphics.BlendMode.Destination: return SKBlendMode.Dst;
        case Graphics.BlendMode.ExclusiveOr: return SKBlendMode.Xor;
        // Unmapped modes fall back to source-over.
        default: return SKBlendMode.SrcOver;
      }
    }

    #endregion
  }
}
