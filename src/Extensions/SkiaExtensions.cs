/*
 * Adapts the library's drawing types to SkiaSharp. It maps enums, colours, rectangles, matrices,
 * styles and shapes to their Skia counterparts, and adds a few canvas and image helpers. Shapes
 * become an SKPath through a shared point-list builder, with an SKPaint built from the style.
 * Styles become an SKPaint by layering stroke, fill and text settings onto one paint, and that
 * order decides the resulting paint style and colour. Apart from the rotation and clear helpers,
 * which change the canvas passed in, each method builds new Skia objects, and any SKPaint or
 * SKImage returned belongs to the caller.
 */
using OblaRo;
using OblaRo.Collections;
using OblaRo.Drawing;
using OblaRo.Media;
using OblaRo.Spatial;
using SkiaSharp;
using System;
using System.Linq;

namespace OblaRo.Extensions
{
  public static class SkiaExtensions
  {
    #region SKImage

    /// <summary>
    /// Draws the whole source stretched into a fresh surface of newSize, so the aspect ratio is not
    /// kept. The snapshot is taken before the surface is disposed, and the caller owns the returned
    /// image.
    /// </summary>
    public static SKImage Resize ( this SKImage source, SizeI newSize )
    {
      using ( SKSurface scaledSurface = SKSurface.Create ( new SKImageInfo ( newSize.Width, newSize.Height ) ) )
      {
        scaledSurface.Canvas.DrawImage ( source, new SKRectI ( 0, 0, newSize.Width, newSize.Height ), null );

        scaledSurface.Canvas.Flush ();

        return scaledSurface.Snapshot ();
      }
    }

    #endregion

    #region SKColor

    #region Canvas

    /// <summary>
    /// Replaces the canvas matrix with its current TotalMatrix combined with a rotation about the
    /// bounds' centre. Calling it twice therefore compounds the two rotations. Rotations within
    /// 0.01 of zero leave the canvas untouched.
    /// </summary>
    public static void Rotate ( this SKCanvas canvas, float rotation, Extent rotatedBounds )
    {
      if ( ! rotation.IsEquivalentToZero ( Tolerance.Offset ( 0.01f ) ) )
      {
        Point origin = rotatedBounds.Center;

        SKMatrix currentMatrix = canvas.TotalMatrix,
                 rotationMatrix = SKMatrix.CreateRotationDegrees ( rotation, origin.X, origin.Y ),
                 newMat = currentMatrix.PreConcat ( rotationMatrix );

        // For turns near 90 or 270 degrees, the pivot moves onto the diagonal and the axes are
        // rescaled. Only values inside these ranges as given take that branch; -90, for example,
        // takes the plain path.
        bool quarterTurn = rotation.IsBetween ( 45, 135 ),
             threeQuarterTurn = rotation.IsBetween ( 225, 315 );

        if ( quarterTurn || threeQuarterTurn )
        {
          // A quarter turn pivots at (centre.X, centre.X) and a three-quarter turn at (centre.Y,
          // centre.Y).
          float c = quarterTurn ? rotatedBounds.Center.X : rotatedBounds.Center.Y;

          origin = new Point ( c, c );

          rotationMatrix = SKMatrix.CreateRotationDegrees ( rotation, origin.X, origin.Y );

          newMat = currentMatrix.PreConcat ( rotationMatrix );

          // PreConcat applies this scale to points before the rotation and the existing matrix.
          // With Aspect.Ratio 2, x is halved and y doubled before rotating.
          SKMatrix fitScale = SKMatrix.CreateScale ( 1 / rotatedBounds.Aspect.Ratio, rotatedBounds.Aspect.Ratio );

          newMat = newMat.PreConcat ( fitScale );
        }
        canvas.SetMatrix ( newMat );
      }
    }

    public static void Clear ( this SKCanvas canvas, Color color )
    {
      canvas.Clear ( color.ToSKColor () );
    }

    public static void SetMatrix ( this SKCanvas canvas, IMatrix matrix )
    {
      canvas.SetMatrix ( matrix.ToSKMatrix () );
    }

    #endregion

    #region Paint

    /// <summary>
    /// Only Round maps to a round join; every other style gets a miter join.
    /// </summary>
    public static SKStrokeJoin ToSKStrokeJoin ( this StrokeJointStyle s )
    {
      return s == StrokeJointStyle.Round ? SKStrokeJoin.Round : SKStrokeJoin.Miter;
    }

    /// <summary>
    /// Only Round maps to a round cap; every other style gets a square cap.
    /// </summary>
    public static SKStrokeCap ToSKStrokeCap ( this StrokeJointStyle s )
    {
      return s == StrokeJointStyle.Round ? SKStrokeCap.Round : SKStrokeCap.Square;
    }

    /// <summary>
    /// Only Argb has a Skia colour type here; any other format yields Unknown.
    /// </summary>
    public static SKColorType ToSKColorType ( this ImagePixelFormat f )
    {
      return f == ImagePixelFormat.Argb ? SKColorType.Rgba8888 : SKColorType.Unknown;
    }

    public static SKFontStyleWeight ToSKFontWeight ( this TextWeight w )
    {
      switch ( w )
      {
        case TextWeight.Thin:       return SKFontStyleWeight.Thin;
        case TextWeight.UltraLight: return SKFontStyleWeight.ExtraLight;
        case TextWeight.Light:      return SKFontStyleWeight.Light;
        case TextWeight.Normal:     return SKFontStyleWeight.Normal;
        case TextWeight.Medium:     return SKFontStyleWeight.Medium;
        case TextWeight.SemiBold:   return SKFontStyleWeight.SemiBold;
        case TextWeight.Bold:       return SKFontStyleWeight.Bold;
        case TextWeight.UltraBold:  return SKFontStyleWeight.ExtraBold;
        case TextWeight.Heavy:      return SKFontStyleWeight.Black;
        case TextWeight.UltraHeavy: return SKFontStyleWeight.ExtraBlack;
        // Weights not listed fall back to Normal.
        default:                    return SKFontStyleWeight.Normal;
      }
    }

    #endregion

    #region Misc conversions

    public static SKMatrix ToSKMatrix ( this IMatrix matrix )
    {
      return new SKMatrix ( matrix.ToColumnMajorArray () );
    }

    public static SKRoundRect ToSKRoundRect ( this RectangularShape rect, Size cornerRadius )
    {
      return new SKRoundRect ( rect.Bounds.ToSKRect (), cornerRadius.Width, cornerRadius.Height );
    }

    public static SKRoundRect ToSKRoundRect ( this RectangularShape rect, float radiusX, float radiusY )
    {
      return new SKRoundRect ( rect.Bounds.ToSKRect (), radiusX, radiusY );
    }

    public static SKRect ToSKRect ( this Extent extent )
    {
      return new SKRect ( extent.Left, extent.Top, extent.Right, extent.Bottom );
    }

    /// <summary>
    /// Extent is built from position plus size, so the right and bottom edges of the SKRect come
    /// back through Width and Height.
    /// </summary>
    public static Extent ToOblaRoExtent ( this SKRect rect )
    {
      return new Extent ( rect.Left, rect.Top, rect.Width, rect.Height );
    }

    public static SKRectI ToSKRectI ( this Extent extent )
    {
      // Each edge is converted to an integer on its own, so the resulting width can differ from
      // the converted width.
      return new SKRectI ( extent.Left.ToInt32 (), extent.Top.ToInt32 (), extent.Right.ToInt32 (), extent.Bottom.ToInt32 () );
    }

    public static SKColor ToSKColor ( this Color color )
    {
      // Reorders the channels into Skia's argument order of red, green, blue and then alpha.
      return new SKColor ( color.R, color.G, color.B, color.A );
    }

    public static SKColor? ToSKColor ( this Color? color )
    {
      // A null colour stays null.
      return color.HasValue ? color.Value.ToSKColor () : null;
    }

    public static SKPoint ToSKPoint ( this Point point )
    {
      return new SKPoint ( point.X, point.Y );
    }

    public static SKBlendMode ToSKBlendMode ( this BlendMode b )
    {
      switch ( b )
      {
        case BlendMode.Clear: return SKBlendMode.Clear;
        case BlendMode.Plus: return SKBlendMode.Plus;
        case BlendMode.Screen: return SKBlendMode.Screen;
        case BlendMode.Lighten: return SKBlendMode.Lighten;
        case BlendMode.Exclusion: return SKBlendMode.Exclusion;
        case BlendMode.HardLight: return SKBlendMode.HardLight;
        case BlendMode.Darken: return SKBlendMode.Darken;
        case BlendMode.Difference: return SKBlendMode.Difference;
        case BlendMode.ColorBurn: return SKBlendMode.ColorBurn;
        case BlendMode.Overlay: return SKBlendMode.Overlay;
        case BlendMode.Multiply: return SKBlendMode.Multiply;
        case BlendMode.Modulate: return SKBlendMode.Modulate;
        case BlendMode.ColorDodge: return SKBlendMode.ColorDodge;
        case BlendMode.SoftLight: return SKBlendMode.SoftLight;
        case BlendMode.Hue: return SKBlendMode.Hue;
        case BlendMode.Saturation: return SKBlendMode.Saturation;
        case BlendMode.Color: return SKBlendMode.Color;
        case BlendMode.Luminosity: return SKBlendMode.Luminosity;
        case BlendMode.DestinationIn: return SKBlendMode.DstIn;
        case BlendMode.DestinationATop: return SKBlendMode.DstATop;
        case BlendMode.DestinationOut: return SKBlendMode.DstOut;
        case BlendMode.DestinationOver: return SKBlendMode.DstOver;
        case BlendMode.SourceIn: return SKBlendMode.SrcIn;
        case BlendMode.SourceATop: return SKBlendMode.SrcATop;
        case BlendMode.SourceOut: return SKBlendMode.SrcOut;
        case BlendMode.SourceOver: return SKBlendMode.SrcOver;
        case BlendMode.Source: return SKBlendMode.Src;
        case BlendMode.Destination: return SKBlendMode.Dst;
        case BlendMode.ExclusiveOr: return SKBlendMode.Xor;
        // Unmapped modes fall back to source-over, the usual alpha compositing.
        default: return SKBlendMode.SrcOver;
      }
    }

    /// <summary>
    /// Builds the path through the overload below and disposes the paint it produces, so only the
    /// geometry is kept.
    /// </summary>
    public static SKPath ToSkPath ( this Shape shape, Style style )
    {
      var result = shape.ToSkPath ( style, out SKPaint paint );

      paint?.Dispose ();

      return result;
    }
    
    /// <summary>
    /// The paint is created before the shape switch because the arrow case changes its Style, and
    /// the caller owns and must dispose it. Ellipses and rectangles are flattened to 64-segment
    /// outlines and closed, lines and polylines stay open, polygons are closed, and unknown shapes
    /// yield an empty path.
    /// </summary>
    public static SKPath ToSkPath ( this Shape shape, Style style, out SKPaint paint )
    {
      paint = style.ToSKPaint ();

      int segments = 64;

      switch ( shape )
      {
        case Ellipse ellipse:
          return ellipse.ToOutline ( segments ).Points.ReadOnly.ToSkPath ( true );
        case Rectangle rectangle:
          return rectangle.ToOutline ( segments ).Points.ReadOnly.ToSkPath ( true );
        case Arrow arrow:
          // The arrow outline is sized by the stroke thickness, or by 0 when the style has no
          // stroke.
          float thickness = ( style as StrokedStyle )?.Stroke?.Thickness ?? 0f;

          IReadOnlyArray<Point> pts = arrow.ToOutline ( thickness ).Points.ReadOnly;
          paint.Style = SKPaintStyle.StrokeAndFill;

          // The point order is reversed when the head lies above the tail, meaning it has the
          // smaller Y.
          bool reverseWinding = arrow.Head.Y < arrow.Tail.Y;

          return pts.ToSkPath ( true, reverseWinding );
        case Line line:
          return line.Points.ToSkPath ( false );
        case Polyline polyline:
          return polyline.Points.ReadOnly.ToSkPath ( false );
        case Polygon polygon:
          return polygon.Points.ReadOnly.ToSkPath ( true );
        default:
          return new SKPath ();
      }
    }

    /// <summary>
    /// Returns outline points without building a path. Arrows, lines and unknown shapes give an
    /// empty array, and polyline and polygon points are returned as stored.
    /// </summary>
    public static IReadOnlyArray<SKPoint> ToSkPointsClosed ( this Shape shape )
    {
      int segments = 64;

      switch ( shape )
      {
        case Ellipse ellipse:
          return ellipse.ToOutline ( segments ).Points.ReadOnly.ToSkPoints ();
        case Rectangle rectangle:
          return rectangle.ToOutline ( segments ).Points.ReadOnly.ToSkPoints ();
        case Polyline polyline:
          return polyline.Points.ReadOnly.ToSkPoints ();
        case Polygon polygon:
          return polygon.Points.ReadOnly.ToSkPoints ();
        default:
          return ReadOnlyArray<SKPoint>.Empty;
      }
    }

    public static IReadOnlyArray<SKPoint> ToSkPoints ( this IReadOnlyArray<Point> points )
    {
      return points.SelectToReadOnly ( p => new SKPoint ( p.X, p.Y ) );
    }

    /// <summary>
    /// Starts at the first point and adds a straight segment to each later one. Empty input gives
    /// an empty path, and a single point gives only a move. When close is true, a segment is added
    /// back to the start. Reversing works on a copy, so the caller's array is unchanged.
    /// </summary>
    public static SKPath ToSkPath ( this IReadOnlyArray<Point> points, bool close, bool reverseWinding = false )
    {
      var path = new SKPath ();

      if ( points.Count == 0 )
        return path;

      if ( reverseWinding )
        points = points.Reverse ().ToReadOnly ();

      path.MoveTo ( points [ 0 ].ToSKPoint () );

      foreach ( Point p in points.Skip ( 1 ) )
        path.LineTo ( p.X, p.Y );

      if ( close )
        path.Close ();

      return path;
    }

    public static SKEncodedImageFormat ToSKEncodedImageFormat ( this ImageEncoding encoding )
    {
      // Every encoding maps to PNG.
      return SKEncodedImageFormat.Png;
    }

    #endregion

    #region OblaRo Paint conversions 

    /// <summary>
    /// Applies only the blend mode and stroke settings, even when the style also has a fill.
    /// </summary>
    public static SKPaint ToSKPaintStroke ( this OblaRo.Drawing.Style style )
    {
      var paint = new SKPaint
      {
        BlendMode = style.BlendMode.ToSKBlendMode ()
      };

      if ( style is StrokedStyle strokedStyle )
        paint.SetStroke ( strokedStyle );

      return paint;
    }

    /// <summary>
    /// Applies only the blend mode and fill settings, even when the style also has a stroke.
    /// </summary>
    public static SKPaint ToSKPaintFill ( this OblaRo.Drawing.Style style )
    {
      var paint = new SKPaint
      {
        BlendMode = style.BlendMode.ToSKBlendMode ()
      };

      if ( style is FilledStyle filledStyle )
        paint.SetFill ( filledStyle );

      return paint;
    }

    /// <summary>
    /// Layers stroke, then fill, then text onto one paint. Because a paint holds one colour, a
    /// solid fill colour replaces a solid stroke colour.
    /// </summary>
    public static SKPaint ToSKPaint ( this OblaRo.Drawing.Style style )
    {
      var paint = new SKPaint
      {
        BlendMode = style.BlendMode.ToSKBlendMode ()
      };

      if ( style is StrokedStyle strokedStyle )
        paint.SetStroke ( strokedStyle );

      if ( style is FilledStyle filledStyle )
        paint.SetFill ( filledStyle );

      if ( style is TextStyle textStyle )
        paint.SetText ( textStyle );

      return paint;
    }

    /// <summary>
    /// Returns false and leaves the paint unchanged when there is no stroke. Opacity is folded into
    /// the colour's alpha, and a brush that is not solid leaves the paint colour unchanged.
    /// </summary>
    private static bool SetStroke ( this SKPaint paint, StrokedStyle style )
    {
      var stroke = style?.Stroke;

      if ( stroke == null || !style.HasStroke () )
        return false;

      paint.Style = SKPaintStyle.StrokeAndFill;
      // In SkiaSharp, setting IsStroke to true sets Style to Stroke, overriding the line above.
      // SetFill relies on this to upgrade the style to StrokeAndFill.
      paint.IsStroke = true;

      paint.StrokeWidth = stroke.Thickness;
      paint.StrokeJoin = stroke.JointStyle.ToSKStrokeJoin ();
      paint.StrokeCap = stroke.JointStyle.ToSKStrokeCap ();

      if ( stroke.Brush is SolidColorBrush scb )
      {
        paint.Color = scb.Color.MultiplyOpacity ( style.Opacity ).ToSKColor ();
      }
      return true;
    }

    private static bool SetFill ( this SKPaint paint, FilledStyle style )
    {
      if ( !style.HasFill () )
        return false;

      // A paint that is already stroking gains a fill; any other style becomes Fill only.
      paint.Style = ( paint.Style == SKPaintStyle.Stroke ) ? SKPaintStyle.StrokeAndFill : SKPaintStyle.Fill;

      if ( style.Fill  is SolidColorBrush scb )
      {
        paint.Color = scb.Color.MultiplyOpacity ( style.Opacity ).ToSKColor ();
      }

      return true;
    }

    private static void SetText ( this SKPaint paint, TextStyle style )
    {
      if ( style == null )
        return;

      paint.Typeface = style.Format.ToSKTypeface ();
      paint.SubpixelText = true;
      paint.TextSize = style.Format.FontSize;
    }

    #endregion

    public static SKFont ToSKFont ( this TextStyle style )
    {
      // Uses a horizontal scale of 1 and no skew, with subpixel positioning.
      return new SKFont ( style.Format.ToSKTypeface (), style.Format.FontSize, 1, 0 ) { Subpixel = true };
    }

    public static SKTypeface ToSKTypeface ( this ITextFormat f )
    {
      // Typeface lookup goes through SkiaFontManager, keyed by family, weight and italic flag.
      return SkiaFontManager.GetTypeface ( f.FontFamily, f.Weight, f.IsItalic );
    }

    #endregion
  }
}
