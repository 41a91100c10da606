/*
 * Builds QuestPDF page pieces shared by the reports: the font family for a report style, two
 * cover-page layouts, default margins for content pages, and a colour key that wraps highlighter
 * names into rows. The cover-page methods read report.CoverPage and report.Paths directly, so a
 * report must have both set before either is called. The colour-key method also writes the number
 * of rows it built back to its HighlighterColorKeyInfo.
 */
using OblaRo.IO;
using OblaRo.Settings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace OblaRo.Reporting
{
    internal static class ReportExtensions
    {
        /// <summary>
        /// Any ReportStyle other than New or Legacy throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string ToFontFamily(this ReportStyle style)
        {
            return style switch
            {
                ReportStyle.New => "Source Sans Pro",
                ReportStyle.Legacy => "Arial",
                _ => throw new ArgumentOutOfRangeException(nameof(style))
            };
        }

        /// <summary>
        /// Modern cover: Letter size with 54-point side and 36-point top and bottom margins, a
        /// left-aligned header of title, grey report name and subtitle, and a footer with the logo
        /// on the left and the ID and date at the bottom right.
        /// </summary>
        internal static void SetCoverPageDefaults(this PageDescriptor page, Report report)
        {
            page.Size(PageSizes.Letter);
            page.MarginHorizontal(54);
            page.MarginVertical(36);

            page.DefaultTextStyle(t => t.FontFamily("Source Sans Pro").FontSize(10));

            page.Header().Column(c =>
            {
                c.Item()
                    .PaddingTop(12)
                    .PaddingBottom(4)
                    .Text(report.CoverPage.Title)
                    .LineHeight(0.85f)
                    .FontSize(32)
                    .Bold();

                c.Item()
                    .PaddingTop(5)
                    .Text(report.ReportName)
                    .FontSize(20)
                    .FontColor("#999");

                c.Item()
                    .PaddingTop(5)
                    .Text(report.CoverPage.Subtitle)
                    .FontSize(20);
            });

            page.Footer().Row(r =>
            {
                r.RelativeItem(1).MaxHeight(48).Image(report.Paths.GetAssetPath("oblaro-blacktext.png"), ImageScaling.FitArea);

                r.RelativeItem(1).AlignBottom().Column(c =>
                {
                    c.Item().AlignRight().Text($"ID: {report.CoverPage.Id}").Bold();
                    c.Item().PaddingBottom(8).AlignRight().Text(report.CoverPage.Date).Bold().FontColor("#808080");
                });
            });
        }

        /// <summary>
        /// Legacy cover: same size and margins, but Arial, a centred header with the report name in
        /// white above the title, and a footer whose second row puts the ID and date in white at
        /// the left and right.
        /// </summary>
        internal static void SetCoverPageDefaultsLegacy(this PageDescriptor page, Report report)
        {
            page.Size(PageSizes.Letter);
            page.MarginHorizontal(54);
            page.MarginVertical(36);

            page.DefaultTextStyle(t => t.FontFamily("Arial").FontSize(10));

            page.Header().AlignCenter().Column(c =>
            {
                c.Item()
                    .AlignCenter()
                    .PaddingTop(3)
                    .Text(report.ReportName)
                    .FontSize(10)
                    .Bold()
                    .FontColor("#FFF");

                c.Item()
                    .AlignCenter()
                    .PaddingTop(65)
                    .PaddingBottom(4)
                    .Text(report.CoverPage.Title)
                    .LineHeight(0.85f)
                    .FontSize(30);

                c.Item()
                    .AlignCenter()
                    .PaddingTop(5)
                    .Text(report.CoverPage.Subtitle)
                    .FontSize(12);
            });

            page.Footer().Column(c =>
            {
                c.Item().Row(r =>
                {
                    r.RelativeItem(1).AlignCenter().MaxHeight(72).PaddingBottom(20).Image(report.Paths.GetAssetPath("oblaro-blacktext.png"), ImageScaling.FitArea);
                });

                c.Item().Row(r =>
                {
                    r.RelativeItem(1).AlignBottom().AlignLeft().PaddingBottom(3).PaddingLeft(18).Text($"ID: {report.CoverPage.Id}").Bold().FontColor("#FFF");
                    r.RelativeItem(1).AlignBottom().AlignRight().PaddingBottom(3).PaddingRight(18).Text(report.CoverPage.Date).Bold().FontColor("#FFF");
                });
            });
        }

        /// <summary>
        /// Content pages use narrower margins than cover pages: 36 points at the sides and 26 at
        /// top and bottom.
        /// </summary>
        internal static void SetPageDefaults(this PageDescriptor page)
        {
            page.Size(PageSizes.Letter);
            page.MarginHorizontal(36);
            page.MarginVertical(26);
        }

        /// <summary>
        /// Fills rows greedily: each row takes names in order until the next name, plus the gap
        /// before it, would reach the row width. Widths come from each highlighter's Width value,
        /// not from the rendered text.
        /// </summary>
        internal static void HighlighterColorKeyColumn(this IContainer container, HighlighterColorKeyInfo colorKey, Report report)
        {
            container.Column((c) =>
            {
                // With no highlighters the column stays empty and RowCount is not updated.
                if (colorKey.Highlighters.Count == 0)
                    return;

                var availableWidth = 400f;
                var spacing = 20f;

                // More than ten names widen each row from 400 to 720 points.
                if (colorKey.Highlighters.Count > 10)
                    availableWidth *= 1.8f;

                var highlighterIndex = 0;

                var rowCount = 0;

                // This loop depends on the Row callback below running at once and advancing
                // highlighterIndex; each pass adds one row.
                while (highlighterIndex < colorKey.Highlighters.Count)
                {
                    var highlighterRow = c.Item();

                    // Legacy rows are left-aligned with a 12-point indent and a 6-point gap; the
                    // gap changes before any row is filled, so it holds for every row. Other
                    // styles keep the 20-point gap and centre each row.
                    if (report.Style == ReportStyle.Legacy)
                    {
                        highlighterRow = highlighterRow.AlignLeft().PaddingLeft(12.0f);
                        spacing = 6.0f;
                    }
                    else
                    {
                        highlighterRow = highlighterRow.AlignCenter();
                    }

                    highlighterRow.PaddingBottom(colorKey.RowPaddingBottom).Width(availableWidth).Row((r) =>
                    {
                        rowCount++;

                        var rowWidth = 0f;

                        while (highlighterIndex < colorKey.Highlighters.Count)
                        {
                            var highlighter = colorKey.Highlighters[highlighterIndex];

                            // Strict less-than: a name that would end exactly at the row width
                            // starts a new row. With width 400, gap 20 and names 150 wide, the
                            // first fits an empty row, the second gives 150+20+150=320 and fits,
                            // and the third gives 320+20+150=490 and moves to the next row.
                            var fitsInRow = rowWidth + spacing + highlighter.Width < availableWidth;

                            // The first name in a row is always placed, even if it is wider than
                            // the row, so the loop always advances.
                            if (rowWidth == 0 || fitsInRow)
                            {
                                if (rowWidth > 0)
                                {
                                    r.ConstantItem(spacing);
                                    rowWidth += spacing;
                                }

                                var constrainColor = OblaRo.Drawing.Colors.ConstrainPerceivedBrightness(highlighter.Color, report.MaxPerceivedTextLightness, 0.0f);

                                var highlighterCell = r.AutoItem();

                                if (report.Style == ReportStyle.Legacy)
                                    highlighterCell
                                        .Background("#FFF")
                                        .PaddingVertical(0f)
                                        .PaddingHorizontal(2)
                                        .AlignCenter()
                                        .Text(highlighter.Name)
                                        .FontSize(6)
                                        .Bold()
                                        .FontColor(constrainColor.Hex);
                                else
                                    highlighterCell
                                        .Background("#FFF")
                                        .AlignCenter()
                                        .Text(highlighter.Name)
                                        .FontSize(8)
                                        .Bold()
                                        .FontColor(constrainColor.Hex);

                                highlighterIndex++;
                                rowWidth += highlighter.Width;
                                continue;
                            }

                            break;
                        }
                    });
                }

                // Stored only after all rows are built; it counts rows, not names.
                colorKey.RowCount = rowCount;
            });
        }
    }
}
