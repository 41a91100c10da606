/*
 * Builds the layout data for a highlighter color key. The public constructor turns each summary
 * into a name and color pair, and the private constructor measures them with one paint. That paint
 * gives a single row height shared by all rows and a width for each name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaRo.Collections;
using OblaRo.Drawing;
using OblaRo.Extensions;

namespace OblaRo.Reporting;

public class HighlighterColorKeyInfo
{
    public HighlighterColorKeyInfo(IReadOnlyArray<ReportHighlighterSummary> highlighters, float fontSize = 8, bool isBold = true) : this(
        highlighters.Select(h => Tuple.Create(h.Name, h.Color)),
        fontSize,
        isBold)
    {}

    /// <summary>
    /// This initializer runs before the constructor body, so the row height calculation already
    /// sees -2, which pulls each row slightly tighter than the font's natural line.
    /// </summary>
    public float RowPaddingBottom { get; } = -2;

    private HighlighterColorKeyInfo(IEnumerable<Tuple<string,Color>> highlighters, float fontSize, bool isBold)
    {
        TextStyle style = new TextStyle
        {
            Format = { FontFamily = "Source Sans Pro", FontSize = fontSize }
        };
        
        style.Format.Weight = isBold ? TextWeight.Bold : TextWeight.Normal;

        using SkiaSharp.SKPaint paint = style.ToSKPaint();

        paint.GetFontMetrics(out SkiaSharp.SKFontMetrics metrics);

        // In Skia, Top is negative, so Bottom - Top is the full glyph extent; for example, Top
        // -10, Bottom 3 and Leading 1 give 13 + 1 - 2 = 12.
        RowHeight = (metrics.Bottom - metrics.Top) + metrics.Leading + RowPaddingBottom;

        List<HighlighterColorKeyItemInfo> items = new List<HighlighterColorKeyItemInfo>();

        foreach (Tuple<string,Color> t in highlighters)
        {
            // Each name is measured with the same paint, so its width matches the font size and
            // weight used for the row height.
            float width = paint.MeasureText(t.Item1);

            items.Add(new HighlighterColorKeyItemInfo(t.Item1, t.Item2, width));
        }

        Highlighters = items.AsReadOnlyArray();
    }

    public IReadOnlyArray<HighlighterColorKeyItemInfo> Highlighters { get; }

    public float RowHeight { get; }
    
    public float RowCount { get; set; }
}

public readonly struct HighlighterColorKeyItemInfo
{
    public HighlighterColorKeyItemInfo(string name, Color color, float width)
    {
        Name  = name;
        Color = color;
        Width = width;
    }

    public Color  Color { get; }
    public string Name  { get; }
    public float  Width { get; }
}
