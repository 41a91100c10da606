/*
 * Groups the options for a Skia drawing pass: flags for the root transform, forced redraw, media
 * clipping and text layout offset, plus optional invalidated regions.
 */
using OblaRo.Spatial;

namespace OblaRo.Extensions;

public class SkiaDrawingParameters
{
  public bool DoNotTransformRoot
  {get;set;}

  public ExtentCollection? InvalidatedRegions
  {get;set;}

  public bool ForceAll
  {get;set;}

  public bool UseClipRectForMedia
  {get;set;}

  public bool ApplyTextLayoutOffset
  {get;set;}
}
