/*
 * Lays out a PDF report with QuestPDF, either in the Legacy style or the default style as chosen
 * by report.Style. CoverPage and DesignationPage each add one page to the document container. They
 * set the page defaults, the header, the footer and, in Legacy, a background frame, then fill the
 * content through SummaryRow or SummaryRowLegacy and DesignationsTable. Highlighter colors pass
 * through ConstrainPerceivedBrightness with report.MaxPerceivedTextLightness before they are used
 * as text colors. Both page builders read the same DesignationReport and never change it.
 */
using OblaRo.Models;
using QuestPDF.Infrastructure;
using QuestPDF.Fluent;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Drawing;
using OblaRo.Extensions;
using Color = OblaRo.Drawing.Color;
using Colors = OblaRo.Drawing.Colors;
using static OblaRo.Drawing.Colors;
using OblaRo.Collections;
using OblaRo.Settings;
using OblaRo.IO;
using SkiaSharp;

namespace OblaRo.Reporting;

internal static class DesignationReportExtensions
{
	/// <summary>
	/// Draws the Legacy frame in two layers: a dim gray rounded rectangle with a black outline,
	/// then a white rounded rectangle with its own outline, inset from the top and the bottom. The
	/// fill must come before its stroke, and the white layer after the gray one, so that gray shows
	/// only as bands above and below the white panel.
	/// </summary>
	internal static void DrawPageBorderLegacy(this SKCanvas canvas, Size size)
	{
		// One radius serves both layers, so the corners of the inner panel follow the corners of
		// the outer frame.
		float cornerRadius = 24.0f;
		using var paint = new SKPaint { Color = SKColors.DimGray, IsAntialias = true };
		canvas.DrawRoundRect(0, 0, size.Width, size.Height, cornerRadius, cornerRadius, paint);
		using var borderPaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true };
		canvas.DrawRoundRect(0, 0, size.Width, size.Height, cornerRadius, cornerRadius, borderPaint);
		// Inner rect
		var topOffset = 20f;
		var bottomOffset = 20f;
		using var innerPaint = new SKPaint { Color = SKColors.White, IsAntialias = true };
		// The third and fourth values are x and y and the next two are width and height, so the
		// white panel starts 20 down and ends 20 above the bottom. For a 700-high canvas: 700 - 20
		// - 20 = 660 high, spanning y 20 to 680.
		canvas.DrawRoundRect(0, topOffset, size.Width, size.Height - topOffset - bottomOffset, cornerRadius, cornerRadius, innerPaint);
		using var innerBorderPaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true };
		canvas.DrawRoundRect(0, topOffset, size.Width, size.Height - topOffset - bottomOffset, cornerRadius, cornerRadius, innerBorderPaint);
	}

	/// <summary>
	/// In Legacy, the summary sits 72 below the top inside the frame. The default style centres it
	/// vertically. ScaleToFit shrinks the summary instead of letting it overflow the single page.
	/// </summary>
	internal static IDocumentContainer CoverPage(this IDocumentContainer container, DesignationReport report)
	{
		return container.Page(page =>
		{
			if (report.Style == ReportStyle.Legacy)
			{
				page.SetCoverPageDefaultsLegacy(report);
				page.Content()
					.ScaleToFit()
					.PaddingTop(72)
					.AlignCenter()
					.PaddingBottom(30)
					.SummaryRowLegacy(report, true);

				// The 36 padding on every side means the Size passed to DrawPageBorderLegacy is
				// the page area minus 72 in each dimension.
				page.Background()
					.PaddingVertical(36)
					.PaddingHorizontal(36)
					.Canvas(DrawPageBorderLegacy);
			}
			else
			{
				page.SetCoverPageDefaults(report);
				page.Content()
					.ScaleToFit()
					.AlignMiddle()
					.AlignCenter()
					.PaddingBottom(30)
					.SummaryRow(report, true);
			}
		});
	}

	/// <summary>
	/// The color key is built once from the highlighters and shared by whichever footer variant is
	/// chosen. The font family follows the style, and all body text is set to 11.
	/// </summary>
	internal static IDocumentContainer DesignationPage(this IDocumentContainer container, DesignationReport report)
	{
		return container.Page(page =>
		{
			var colorKey = new HighlighterColorKeyInfo(report.Highlighters.AsReadOnlyArray());

			var style = report.Style;
			page.SetPageDefaults();
			if (style == ReportStyle.Legacy)
			{
				page.DefaultTextStyle(t => t.FontFamily("Arial").FontSize(11));
				page.FooterLegacyDesignation(colorKey, report);
			}
			else
			{
				page.DefaultTextStyle(t => t.FontFamily("Source Sans Pro").FontSize(11));
				page.Footer(colorKey, report);
			}
			page.Header(report);
			if (style == ReportStyle.Legacy)
			{
				page.Background()
					.PaddingVertical(36)
					.PaddingHorizontal(36)
					.Canvas(DrawPageBorderLegacy);
			}

			// The designations table comes first, and the summary follows under a rule: black in
			// Legacy, gray #999 otherwise.
			page.Content().Column(c =>
			{
				c.Item().DesignationsTable(report);
				if (report.Style == ReportStyle.Legacy)
				{
					c.Item()
						.PaddingVertical(4)
						.BorderTop(1)
						.BorderColor("#000")
						.Row(r => r.RelativeItem().AlignCenter().PaddingTop(30).SummaryRowLegacy(report));
				}
				else
				{
					c.Item().BorderTop(1).BorderColor("#999")
						.Row(r => r.RelativeItem().AlignCenter().PaddingTop(30).SummaryRow(report));
				}
			});
		});
	}
	
	/// <summary>
	/// isCoverPage changes most of the layout. On the cover, the column is a fixed 440 wide with
	/// spacing 40, the depositions list is shown, row separators are #ccc and text is centred. On
	/// the designations page, the column is relative with a 20 left pad, spacing is 5, separators
	/// are #fff, and the linked-media list is added.
	/// </summary>
	internal static void SummaryRowLegacy(this IContainer container, DesignationReport report, bool isCoverPage = false)
	{
		container.Row(row =>
		{
			var col = isCoverPage
				? row.ConstantItem(440)
				: row.RelativeItem().PaddingLeft(20);
			col.Column(c =>
			{
				var spacing = 5f;
				if(isCoverPage)
				{
					spacing = 40f;
				}
				c.Spacing(spacing);

				if (isCoverPage)
				{
					c.Item().Row(r =>
					{
						r.RelativeItem().Column(cc =>
						{
							foreach (var depo in report.Depositions)
							{
								cc.Item().BorderTop(1).BorderBottom(1).Row(rr =>
								{
									rr.RelativeItem().PaddingTop(7).PaddingBottom(7).AlignCenter().Text(depo.Name + " " + depo.Date.ToTranscriptDateTimeString()).FontSize(11).Bold();
								});
							}
						});
					});
				}
				
				if (report.Highlighters.Any())
				{
					c.Item().Row(r =>
					{
						r.RelativeItem().Column(cc =>
						{
							// The total is summed while the rows are emitted and printed in its
							// own row after the loop. For example, highlighters of 1m30s and 2m00s
							// give a Total Time of 3m30s.
							var duration = TimeSpan.Zero;
							var color = "#fff";
							if (isCoverPage)
							{
								color = "#ccc";
							}
							foreach (var highlighter in report.Highlighters)
							{
								cc.Item().BorderColor(color).BorderBottom(0.5f).Row(rr =>
								{
									var highlighterText = rr.RelativeItem();
									// The highlighter color is capped at the report's maximum
									// perceived lightness, and its Hex value becomes the font
									// color of that row.
									var highlighterColor =
										highlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
									if (isCoverPage)
									{
										highlighterText = highlighterText.AlignCenter().PaddingBottom(3);
									}

									highlighterText.Text(highlighter.Name + ": " + highlighter.Duration.ToDurationString()).FontColor(highlighterColor.Hex).FontSize(10).Bold();
								});
								duration += highlighter.Duration;
							}

							var row = cc.Item();
							if (isCoverPage)
							{
								row = row.BorderTop(1).BorderColor("#000");
							}
							row
								.Row(rr =>
								{
									var col = rr.RelativeItem();
									if (isCoverPage)
									{
										col = col.AlignCenter().PaddingTop(3);
									}
									
									col.Text("Total Time: " + duration.ToDurationString()).FontSize(10).Bold();
								});
						});
					});
				}
				
				// Linked media are listed only off the cover page, one barcode per line.
				if (report.LinkedMedia.Any() && !isCoverPage)
				{
					c.Item().Row(r =>
					{
						r.RelativeItem().Column(cc =>
						{
							cc.Item().Text("Documents linked to video:").FontSize(10).Bold();
							foreach (var media in report.LinkedMedia)
							{
								cc.Item().Text(media.Barcode).FontSize(10);
							}
						});
					});
				}
			});
		});
	}

	/// <summary>
	/// A fixed 360-wide column, with 24-wide slots on both sides of each section. Icon rows use the
	/// left slot for the image, and the highlighter section leaves it empty, so all sections share
	/// the same text edges. includeDepos is true only from the cover page.
	/// </summary>
	internal static void SummaryRow(this IContainer container, DesignationReport report, bool includeDepos = false)
	{
		container.Row(row =>
		{
			row.ConstantItem(360).Column(c =>
			{
				c.Spacing(40);
				if (includeDepos)
				{
					c.Item().Row(r =>
					{
						// The icon is fitted into a 24 by 18 box, keeping its proportions.
						r.ConstantItem(24).Height(18).Image(report.Paths.GetAssetPath("report-transcript.png"),
							ImageScaling.FitArea);
						r.RelativeItem().Column(cc =>
						{
							foreach (var depo in report.Depositions)
							{
								cc.Item().Row(rr =>
								{
									rr.RelativeItem().Text(depo.Name).FontSize(12).Bold();
									rr.AutoItem().AlignRight().Text(depo.Date.ToTranscriptDateTimeString()).FontSize(12).Bold();
								});
							}
						});
						r.ConstantItem(24);
					});
				}
				
				if (report.Highlighters.Any())
				{
					c.Item().Row(r =>
					{
						r.ConstantItem(24);
						r.RelativeItem().Column(cc =>
						{
							var duration = TimeSpan.Zero;
							foreach (var highlighter in report.Highlighters)
							{
								cc.Item().BorderColor("#ccc").BorderBottom(0.5f).Row(rr =>
								{
									var highlighterColor =
										highlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
									rr.RelativeItem().Text(highlighter.Name).FontSize(12).FontColor(highlighterColor.Hex);
									rr.AutoItem().PaddingLeft(10).AlignRight().Text(highlighter.Duration.ToDurationString()).FontSize(12).FontColor(highlighterColor.Hex);
								});
								duration += highlighter.Duration;
							}
							// The total row shows the sum of every listed highlighter's Duration.
							// It is drawn under a black top rule that separates it from the
							// gray-lined rows above.
							cc.Item().BorderColor("#000").BorderTop(1).Row(rr =>
							{
								rr.RelativeItem().Text("TOTAL RUN TIME").FontSize(12).Bold();
								rr.AutoItem().AlignRight().Text(duration.ToDurationString()).FontSize(12).Bold();
							});
						});
						r.ConstantItem(24);
					});
				}
				
				if (report.LinkedMedia.Any())
				{
					c.Item().Row(r =>
					{
						r.ConstantItem(24).Height(18).Image(report.Paths.GetAssetPath("report-document.png"),
							ImageScaling.FitArea);
						r.RelativeItem().Column(cc =>
						{
							cc.Item().Text("Documents linked to video:").FontSize(12);
							foreach (var media in report.LinkedMedia)
							{
								cc.Item().Text(media.Barcode).FontSize(12);
							}
						});
						r.ConstantItem(24);
					});
				}
			});
		});
	}

	/// <summary>
	/// Legacy uses white text with top padding and no border. The default style uses dark text
	/// above a #999 rule.
	/// </summary>
	internal static void Header(this PageDescriptor page, DesignationReport report)
	{
		if (report.Style == ReportStyle.Legacy)
		{
			page.Header()
				.AlignCenter()
				.PaddingTop(12.5f)
				.PaddingBottom(3)
				.Text(report.PageHeader)
				.Bold()
				.FontSize(11)
				.FontColor("#FFF");
		}
		else
		{
			page.Header()
				.AlignCenter()
				.BorderBottom(1)
				.BorderColor("#999")
				.Text(report.PageHeader)
				.Bold()
				.FontSize(11);
		}
	}

	/// <summary>
	/// Three parts: an empty 60-wide slot, a relative middle and a 60-wide page counter. The equal
	/// side widths keep the middle centred. The color key is drawn only when PrintColorKey is set
	/// and at least one highlighter exists. Otherwise the middle stays an empty 20-high slot.
	/// </summary>
	internal static void Footer(this PageDescriptor page, HighlighterColorKeyInfo colorKey,
		DesignationReport report)
	{
		page
			.Footer()
			.BorderTop(1)
			.BorderColor("#999")
			.DefaultTextStyle(t => t.FontSize(9).FontFamily("Source Sans Pro"))
			.Row(r =>
			{
				r.ConstantItem(60);

				var col = r.RelativeItem().PaddingTop(2).Height(20);
				if (report.PrintColorKey && report.Highlighters.Count > 0)
				{
					col.AlignCenter().ScaleToFit()
						.HighlighterColorKeyColumn(colorKey, report);
				}

				r
					.ConstantItem(60)
					.PaddingTop(2)
					.AlignRight()
					.Text(t =>
					{
						t.CurrentPageNumber().Bold();
						t.Span(" / ").Bold();
						t.TotalPages().Bold();
					});
			});
	}

	/// <summary>
	/// The color key is drawn at the left, under the same condition as in Footer. The "Page n/m"
	/// counter takes only the width its text needs and is pushed 36 in from the right and 14 up
	/// from the bottom.
	/// </summary>
	internal static void FooterLegacyDesignation(this PageDescriptor page, HighlighterColorKeyInfo colorKey, DesignationReport report)
	{
		page.Footer()
			.DefaultTextStyle(t => t.FontSize(10).FontColor("FFF").FontFamily("Arial"))
			.Row(r =>
			{
				var col = r.RelativeItem()
					.PaddingLeft(16)
					.Height(20);

				if (report.PrintColorKey && report.Highlighters.Count > 0)
				{
					col
						.AlignLeft()
						.ScaleToFit()
						.HighlighterColorKeyColumn(colorKey, report);
				}

				r.AutoItem()
					.AlignRight()
					.PaddingRight(36)
					.PaddingBottom(14)
					.Text(t =>
					{
						t.Span("Page ").Bold();
						t.CurrentPageNumber().Bold();
						t.Span("/").Bold();
						t.TotalPages().Bold();
					});
			});
	}

	/// <summary>
	/// Four columns are used: 90 for the page/line range, a relative column for the source and line
	/// text, one for the duration and 90 for the ID. Cells are placed by explicit row and column
	/// numbers rather than in sequence.
	/// </summary>
	internal static void DesignationsTable(this IContainer c, DesignationReport report)
	{
		c.Table(t =>
		{
			t.ColumnsDefinition(cc =>
			{
				// The Legacy style gives the duration column zero width. It puts the duration
				// beside the deposition id, across columns 2 and 3, instead.
				var durationColumnWidth = report.Style == ReportStyle.Legacy ? 0 : 70;
				cc.ConstantColumn(90);
				cc.RelativeColumn();
				cc.ConstantColumn(durationColumnWidth);
				cc.ConstantColumn(90);
			});

			if (report.Style == ReportStyle.Legacy)
			{
				t.Header(h =>
				{
					h.Cell()
						.BorderBottom(1)
						.BorderColor("#000")
						.PaddingVertical(2)
						.AlignCenter()
						.Text("Page/Line")
						.Bold()
						.FontSize(9).FontColor("#000");

					h.Cell()
						.BorderBottom(1)
						.BorderColor("#000")
						.PaddingVertical(2)
						.PaddingLeft(8)
						.AlignCenter()
						.Text("Source")
						.Bold()
						.FontSize(9).FontColor("#000");

					// The Legacy duration header cell is left without text, so only the rule spans
					// the zero-width column.
					h.Cell()
						.BorderBottom(1)
						.BorderColor("#000")
						.PaddingVertical(2)
						.AlignCenter();

					h.Cell()
						.BorderBottom(1)
						.BorderColor("#000")
						.PaddingVertical(2)
						.AlignCenter()
						.Text("ID")
						.Bold()
						.FontSize(9).FontColor("#000");
				});
			}
			else
			{
				t.Header(h =>
				{
					h.Cell()
						.BorderRight(1)
						.BorderHorizontal(1)
						.BorderColor("#999")
						.PaddingVertical(2)
						.AlignCenter()
						.Text("D E S I G N A T I O N")
						.Bold()
						.FontSize(9).FontColor("#999");

					h.Cell()
						.BorderHorizontal(1)
						.BorderColor("#999")
						.PaddingVertical(2)
						.PaddingLeft(8)
						.AlignLeft()
						.Text("S O U R C E")
						.Bold()
						.FontSize(9).FontColor("#999");

					h.Cell()
						.BorderRight(1)
						.BorderHorizontal(1)
						.BorderColor("#999")
						.PaddingVertical(2)
						.AlignCenter()
						.Text("D U R A T I O N")
						.Bold()
						.FontSize(9).FontColor("#999");

					h.Cell()
						.BorderHorizontal(1)
						.BorderColor("#999")
						.PaddingVertical(2)
						.AlignCenter()
						.Text("I D")
						.Bold()
						.FontSize(9).FontColor("#999");
				});
			}

			// Maps each highlighter Id to its constrained color. ToDictionary throws on duplicate
			// keys, so highlighter Ids must be unique.
			var colors = report.Highlighters
				.ToDictionary(
					keySelector: (h) => h.Id,
					elementSelector: (h) => h.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness)
				);
			// Row numbers are 1-based and advanced by hand. Each scene uses a spacer row, a header
			// row and a second spacer, then one row per line. For example, a scene with 2 lines
			// starting at row 1 uses rows 1 to 5, and the next scene starts at 6.
			uint row = 1;
			foreach (var scene in report.Scenes)
			{
				var lines = scene.Lines;
				// Scenes whose highlighter is not among report.Highlighters fall back to black.
				var color = colors.ContainsKey(scene.Highlighter.Id) ? colors[scene.Highlighter.Id] : Colors.Black;
				t.Cell().Row(row).Column(1).ColumnSpan(4).Height(4);
				row++;
				var sideCell = t.Cell().Row(row).Column(1).AlignCenter();
				sideCell.Text($"{scene.PageLineRange.Begin} - {scene.PageLineRange.End}");
				if (report.Style == ReportStyle.Legacy)
				{
					t.Cell().Row(row).Column(2).ColumnSpan(2).PaddingHorizontal(8).Row(r => r.RelativeItem().Text($"{scene.DepositionId} ({scene.Duration.ToDurationString()})").Bold());
				}
				else
				{
					t.Cell().Row(row).Column(2).PaddingHorizontal(8).Row(r => r.RelativeItem().Text($"{scene.DepositionId}").Bold());
					t.Cell().Row(row).Column(3).AlignCenter().Text(scene.Duration.ToDurationString());
				}
				// The scene ID spans three rows: the header row, the spacer row below it and the
				// next row.
				t.Cell().Row(row).Column(4).RowSpan(3).PaddingHorizontal(2).AlignCenter().Text(scene.SceneId.ToString()).Bold();
				row++;
				t.Cell().Row(row).Column(1).ColumnSpan(4).Height(2);
				row++;
				// With ShowOnlyPageLines set, only the three scene rows are emitted, and row stays
				// at the next scene's start.
				if (!report.ShowOnlyPageLines)
				{
					foreach (var line in lines)
					{
						// The links are ordered by StartTime, so they are listed in playback
						// order.
						var lineLinks = line
							.LinkedMedia.OrderBy(i => i.StartTime)
							.ToReadOnly();
						if (lineLinks.Any())
						{
							// The link cell goes in the ID column in Legacy and in the page/line
							// column otherwise.
							var column = report.Style == ReportStyle.Legacy
								? 4
								: 1;
							t.Cell().Row(row).Column((uint)column)
								.PaddingHorizontal(4)
								.AlignCenter()
								.Column(cc =>
								{
									foreach (var link in lineLinks)
									{
										cc.Item().AlignCenter().Text(txt =>
										{
											// A clear link shows the word Clear in place of a
											// media id.
											var mediaId = link.IsClear ? "Clear" : link.MediaId.ToString();
											if (report.Style == ReportStyle.Legacy)
											{
												txt.Span(mediaId).FontColor("#000").WrapAnywhere();
											}
											else
											{
												string asset = link.IsClear
													? "report-designation-clear.png"
													: "report-designation-link.png";

												var path = report.Paths.GetAssetPath(asset);

												// A 10-high icon is drawn inline before the id. The
												// negative bottom padding shifts it relative to the
												// text line.
												txt.Element()
													.Height(10)
													.PaddingRight(4)
													.PaddingBottom(-2)
													.AlignMiddle()
													.AlignRight()
													.Image(path, ImageScaling.FitArea);

												txt.Span(mediaId).FontColor("#666").WrapAnywhere();
											}
										});
									}
								});
						}
						// The line text always spans columns 2 and 3. It holds a 36-wide page-line
						// slot, a 12-wide prefix slot, a 6-wide gap and the text. The prefix slot
						// is reserved even when empty, so the text starts at the same x on every
						// line.
						t.Cell().Row(row).Column(2).ColumnSpan(2).PaddingHorizontal(8).Row(r =>
						{
							r.ConstantItem(36).AlignLeft().Text(line.Line.PageLine.ToString()).FontColor(color.Hex);
							var prefixCon = r.ConstantItem(12);
							if (line.Line.IsPrefixed)
							{
								prefixCon.AlignCenter().Text(line.Line.Prefix + ".").FontColor(color.Hex);
							}

							r.ConstantItem(6);
							r.RelativeItem().Text(txt =>
							{
								txt.Span(line.Line.Text).FontColor(color.Hex);
								// The edited label appears only when the line is edited and the
								// report enables ShowEditedLineLabels.
								if (line.Line.IsEdited && report.ShowEditedLineLabels)
								{
									txt.Span("  (edited)").FontColor("#666").FontSize(9);
								}
							});
						});

						// The row advances once per line, whether or not the line had a link cell.
						row++;
					}
				}
			}
		});
	}
}
