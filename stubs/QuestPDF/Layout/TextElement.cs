// Stand-in for QuestPDF, which no package registry here serves.
using System.Text.RegularExpressions;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout
{
    internal enum SpanKind
    {
        Text,
        PageNumber,
        TotalPages,
        Element
    }

    internal sealed class TextSpan
    {
        public string Text = "";
        public SpanKind Kind;
        public TextStyle Style = new();
        public float LineHeight = 1;
        public bool WrapAnywhere;
        public Container? Inline;
        public SKPaint Paint = new();
        public List<(string Text, float Width)>? MeasuredTokens;

        public string CurrentText => Kind switch
        {
            SpanKind.PageNumber => Element.State.PageNumber.ToString(),
            SpanKind.TotalPages => Math.Max(Element.State.TotalPages, Element.State.PageNumber).ToString(),
            _ => Text
        };
    }

    internal sealed partial class TextElement : Element
    {
        public readonly List<TextSpan> Spans = new();
        private float cachedWidth = -1;
        private List<Line> cachedLines = new();

        private sealed class Piece
        {
            public required TextSpan Span;
            public required string Text;
            public float X, Width;
            public Plan Box;
        }

        private sealed class Line
        {
            public readonly List<Piece> Pieces = new();
            public float Width, Ascent, Height;
            public bool Wrapped;
        }

        [GeneratedRegex(@"\n|[^\S\n]+|\S+")]
        private static partial Regex Words();

        [GeneratedRegex(@"\n|[^\S\n]+|\S")]
        private static partial Regex Characters();

        protected override IEnumerable<Element> Children => Spans.Where(span => span.Inline != null).Select(span => span.Inline!);

        public override void Inherit(TextStyle style)
        {
            foreach (var span in Spans)
            {
                var resolved = style.Over(span.Style);
                var bold = resolved.IsBold == true;
                var typeface = FontManager.GetTypeface(resolved.FamilyName, bold);
                span.Paint = new SKPaint
                {
                    Typeface = typeface,
                    TextSize = resolved.SizeInPoints ?? 12,
                    Color = ParseColor(resolved.ColorHex),
                    IsAntialias = true,
                    FakeBoldText = bold && typeface.FontWeight < (int)SKFontStyleWeight.SemiBold
                };
                span.MeasuredTokens = null;
                span.Inline?.Inherit(resolved);
            }
        }

        public override void Reset()
        {
            base.Reset();
            cachedWidth = -1;
        }

        /// <summary>
        /// This stub gives Wrap whenever all of the text's lines together are taller than the
        /// space, and Draw always paints every line. A text block therefore never splits across
        /// pages here, unlike QuestPDF, which draws the lines that fit and continues on the next
        /// page.
        /// </summary>
        public override Plan Measure(Size available)
        {
            var lines = Layout(available.Width);
            var height = lines.Sum(line => line.Height);
            return height > available.Height + Tolerance ? Plan.Wrap : Plan.Full(lines.Max(line => line.Width), height);
        }

        public override bool Draw(Size available)
        {
            float y = 0;
            foreach (var line in Layout(available.Width))
            {
                var baseline = y + line.Ascent;
                foreach (var piece in line.Pieces)
                {
                    if (piece.Span.Inline != null)
                        DrawAt(piece.Span.Inline, piece.X, baseline - piece.Box.Height, new Size(piece.Box.Width, piece.Box.Height));
                    else
                        Canvas.DrawText(piece.Text, piece.X, baseline, piece.Span.Paint);
                }
                y += line.Height;
            }
            return true;
        }

        private List<Line> Layout(float maxWidth)
        {
            var cacheable = Spans.All(span => span.Kind is SpanKind.Text or SpanKind.Element);
            if (cacheable && cachedWidth == maxWidth)
                return cachedLines;

            var lines = new List<Line> { new() };
            foreach (var span in Spans)
            {
                if (span.Inline != null)
                {
                    var box = span.Inline.Measure(new Size(Math.Max(0, maxWidth), Unbounded));
                    if (box.Fits)
                        Append(lines, span, "", box.Width, box, box.Height, box.Height, maxWidth);
                    continue;
                }

                span.Paint.GetFontMetrics(out var metrics);
                foreach (var (token, width) in Tokens(span))
                {
                    if (token == "\n")
                    {
                        Grow(lines[^1], -metrics.Ascent, metrics.Descent - metrics.Ascent, span.LineHeight);
                        lines.Add(new Line());
                        continue;
                    }
                    Append(lines, span, token, width, default, -metrics.Ascent, metrics.Descent - metrics.Ascent, maxWidth);
                }
            }

            foreach (var line in lines.Where(line => line.Wrapped && line.Pieces[^1].Span.Inline == null))
            {
                var last = line.Pieces[^1];
                last.Width = last.Span.Paint.MeasureText(last.Text.TrimEnd());
                line.Width = last.X + last.Width;
            }

            if (cacheable)
            {
                cachedWidth = maxWidth;
                cachedLines = lines;
            }
            return lines;
        }

        private static List<(string Text, float Width)> Tokens(TextSpan span)
        {
            if (span.MeasuredTokens != null)
                return span.MeasuredTokens;
            var tokens = (span.WrapAnywhere ? Characters() : Words()).Matches(span.CurrentText.Replace("\r", ""))
                .Select(token => (token.Value, token.Value == "\n" ? 0 : span.Paint.MeasureText(token.Value)))
                .ToList();
            if (span.Kind == SpanKind.Text)
                span.MeasuredTokens = tokens;
            return tokens;
        }

        private static void Append(List<Line> lines, TextSpan span, string text, float width, Plan box, float ascent, float height, float maxWidth)
        {
            var line = lines[^1];
            var isSpace = text.Length > 0 && string.IsNullOrWhiteSpace(text);
            if (line.Pieces.Count > 0 && line.Width + width > maxWidth + Tolerance)
            {
                if (isSpace)
                    return;
                line.Wrapped = true;
                lines.Add(line = new Line());
            }
            Grow(line, ascent, height, span.Inline == null ? span.LineHeight : 1);
            var last = line.Pieces.Count > 0 ? line.Pieces[^1] : null;
            if (last != null && last.Span == span && span.Inline == null)
            {
                last.Text += text;
                last.Width += width;
            }
            else
            {
                line.Pieces.Add(new Piece { Span = span, Text = text, X = line.Width, Width = width, Box = box });
            }
            line.Width += width;
        }

        private static void Grow(Line line, float ascent, float height, float lineHeight)
        {
            var scaledHeight = height * lineHeight;
            line.Height = Math.Max(line.Height, scaledHeight);
            line.Ascent = Math.Max(line.Ascent, ascent + (scaledHeight - height) / 2);
        }
    }
}
