/*
 * Lays out a transcript report with QuestPDF. A cover page summarises each deposition and the time
 * per highlighter. The transcript pages follow in one of two forms: standard, one transcript page
 * per item, or condensed, four transcript pages on each sheet in a 2x2 grid. Every builder chooses
 * between the Legacy and modern look from report.Style. Legacy pages get SkiaSharp-drawn rounded
 * gray frames on the background layer, with white footer and header text placed over the gray
 * bands. Each transcript page, whatever its form, is drawn by TranscriptPageContent. It finds the
 * page's first line with the binary search FindLineIndex, sizes the font from the line count, and
 * fills per-line highlighter boxes through TryGetHighlighterColors.
 */
using System;
using System.Linq;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

using OblaRo;
using OblaRo.Collections;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Transcripts;
using OblaRo.Media;
using OblaRo.Settings;

using Color = OblaRo.Drawing.Color;
using TextStyle = QuestPDF.Infrastructure.TextStyle;

namespace OblaRo.Reporting
{
	/// <summary>
	/// Extension methods chained onto QuestPDF containers and descriptors. The document-level
	/// builders return the container they were given so further pages can be appended in sequence.
	/// </summary>
	internal static class TranscriptReportExtensions
	{
		/// <summary>
		/// Paints the legacy page frame in four passes: a dim gray rounded fill over the whole
		/// canvas, its black outline, a white rounded panel inset 20 from top and bottom, and that
		/// panel's outline. The panel must be painted after the gray fill, or the gray would cover
		/// it. Gray then shows only as bands at the top and bottom. Example: a 540 x 720 canvas
		/// gets a white panel from y 20 to 700.
		/// </summary>
		internal static void DrawPageBorderLegacy(this SKCanvas canvas, Size size)
		{
			// Transcript pages require a decorative border
			float borderRadius = 24;
			using(SKPaint fillPaint = new SKPaint { Color = SKColors.DimGray, IsAntialias = true })
			{
				canvas.DrawRoundRect(0, 0, size.Width, size.Height, borderRadius, borderRadius, fillPaint);
				using(SKPaint strokePaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true })
				{
					canvas.DrawRoundRect(0, 0, size.Width, size.Height, borderRadius, borderRadius, strokePaint);
					float borderTop = 20;
					float borderBottom = 20;
					using(SKPaint innerFillPaint = new SKPaint { Color = SKColors.White, IsAntialias = true })
					{
						canvas.DrawRoundRect(0, borderTop, size.Width, size.Height - borderTop - borderBottom, borderRadius, borderRadius, innerFillPaint);
						using(SKPaint innerStrokePaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true })
						{
							canvas.DrawRoundRect(0, borderTop, size.Width, size.Height - borderTop - borderBottom, borderRadius, borderRadius, innerStrokePaint);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the single cover page. Legacy uses legacy page defaults, a top-offset summary and
		/// the framed background. Modern centres the summary vertically and draws no frame.
		/// </summary>
		internal static IDocumentContainer CoverPage(this IDocumentContainer container, TranscriptReport report)
		{
			return container.Page(page =>
			{
				if(report.Style == ReportStyle.Legacy)
				{
					page.SetCoverPageDefaultsLegacy(report);

					// ScaleToFit shrinks the summary when many depositions or highlighters would
					// not fit in the page's content area.
					page.Content()
						.ScaleToFit()
						.PaddingTop(72)
						.AlignCenter()
						.PaddingBottom(30)
						.SummaryRowLegacy(report);

					// Background layer
					page.Background()
						.PaddingVertical(36)
						.PaddingHorizontal(36)
						.Canvas(DrawPageBorderLegacy);
				}
				else
				{
					// The modern cover page has no Background layer, so it is plain.
					page.SetCoverPageDefaults(report);

					page.Content()
						.ScaleToFit()
						.AlignMiddle()
						.AlignCenter()
						.PaddingBottom(30)
						.SummaryRow(report);
				}
			});
		}

		/// <summary>
		/// Builds the modern cover summary in a fixed 360-pt column with 40-pt spacing. The first
		/// block is an icon beside the list of deposition names with their right-aligned dates. The
		/// second block is added only when the report has highlighters: one row per highlighter
		/// with its duration, then a bold total.
		/// </summary>
		internal static void SummaryRow(this IContainer container, TranscriptReport report) // Modern
		{
			container.Row(row =>
			{
				row.ConstantItem(360)
					.Column(c =>
					{
						c.Spacing(40);

						c.Item().Row(r =>
						{
							// The icon cell is 24 x 18. The image is scaled with FitArea so its
							// aspect ratio holds inside that box.
							r.ConstantItem(24).Height(18).Image(report.Paths.GetAssetPath("report-transcript.png"), ImageScaling.FitArea);

							r.RelativeItem().Column(cc =>
							{
								foreach(TranscriptReportDeposition d in report.Depositions)
								{
									cc.Item().Row(rr =>
									{
										rr.RelativeItem().Text(d.Name).FontSize(12).Bold();
										rr.AutoItem().AlignRight().Text(d.Date.ToTranscriptDateTimeString(false)).FontSize(12).Bold();
									});
								}
							});

							// This empty 24-pt cell mirrors the icon cell on the left, so the
							// deposition list stays centred in the column.
							r.ConstantItem(24);
						});

						if(report.Highlighters.Any())
						{
							c.Item().Row(r =>
							{
								// Blank 24-pt cells on both sides line up the highlighter list
								// with the deposition list above it.
								r.ConstantItem(24);

								r.RelativeItem().Column(cc =>
								{
									// The total is summed in the same loop that emits the rows, so
									// it covers exactly the listed highlighters. For example, 1
									// min 30 s and 2 min 45 s give 4 min 15 s.
									TimeSpan duration = TimeSpan.Zero;
									foreach(ReportHighlighterSummary h in report.Highlighters)
									{
										// Each highlighter colour is passed through
										// ConstrainPerceivedBrightness with
										// report.MaxPerceivedTextLightness before it is used as
										// the text colour for that row.
										Color color = h.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
										cc.Item().BorderBottom(.5f).BorderColor("#ccc").Row(rr =>
										{
											rr.RelativeItem().Text(h.Name).FontSize(12).FontColor(color.Hex);
											rr.AutoItem().PaddingLeft(10).AlignRight().Text(h.Duration.ToDurationString(0, false)).FontSize(12).FontColor(color.Hex);
										});
										duration += h.Duration;
									}

									cc.Item().BorderTop(1).BorderColor("#000").Row(rr =>
									{
										rr.RelativeItem().Text("TOTAL RUN TIME").FontSize(12).Bold();
										rr.AutoItem().AlignRight().Text(duration.ToDurationString(0, false)).FontSize(12).Bold();
									});
								});

								r.ConstantItem(24);
							});
						}
					});
			});
		}

		/// <summary>
		/// Legacy version of the cover summary in a wider 440-pt column. Each deposition is a
		/// single centred line of name and date between top and bottom rules. Each highlighter is a
		/// centred "Name: duration" line, and a "Total Time" line follows them.
		/// </summary>
		internal static void SummaryRowLegacy(this IContainer container, TranscriptReport report)
		{
			container.Row(row =>
			{
				row.ConstantItem(440)
					.Column(c =>
					{
						c.Spacing(40);

						c.Item().Row(r =>
						{
							r.RelativeItem().Column(cc =>
							{
								foreach(TranscriptReportDeposition d in report.Depositions)
								{
									cc.Item().Row(rr =>
									{
										rr.RelativeItem()
											.BorderTop(1)
											.BorderBottom(1)
											.PaddingTop(7)
											.PaddingBottom(7)
											.AlignCenter()
											.Text(d.Name + " " + d.Date.ToTranscriptDateTimeString(false))
												.FontSize(11).Bold()
											;
									});
								}
							});
						});

						// Skipped entirely when there are no highlighters, so no zero total is
						// printed.
						if(report.Highlighters.Any())
						{
							c.Item().Row(r =>
							{
								r.RelativeItem().Column(cc =>
								{
									TimeSpan duration = TimeSpan.Zero;
									// Same summing as the modern summary: the total equals the sum
									// of the durations printed above it.
									foreach(ReportHighlighterSummary h in report.Highlighters)
									{
										Color color = h.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
										cc.Item().BorderBottom(.5f).BorderColor("#ccc").Row(rr =>
										{
											rr.RelativeItem()
												.PaddingVertical(3)
												.AlignCenter()
												.Text(h.Name + ": " + h.Duration.ToDurationString(0, false)).FontSize(10).Bold().FontColor(color.Hex)
												;
										});
										duration += h.Duration;
									}

									cc.Item().BorderTop(1).BorderColor("#000").Row(rr =>
									{
										rr.RelativeItem()
											.PaddingTop(3)
											.AlignCenter()
											.Text("Total Time: " + duration.ToDurationString(0, false)).FontSize(10).Bold()
											;
									});
								});
							});
						}
					});
			});
		}

		/// <summary>
		/// Modern footer above a gray rule. The blank 60-pt cell on the left balances the 60-pt
		/// page-number cell on the right, so the colour key stays centred. The key is drawn only
		/// when PrintColorKey is set and at least one highlighter exists; otherwise the middle cell
		/// stays empty.
		/// </summary>
		internal static void Footer(this PageDescriptor page, HighlighterColorKeyInfo colorKey, TranscriptReport report)
		{
			page.Footer().BorderTop(1).BorderColor("#999")
				.DefaultTextStyle(t => t.FontSize(9).FontFamily("Source Sans Pro"))
				.Row(r =>
				{
					r.ConstantItem(60);

					IContainer cell = r.RelativeItem().PaddingTop(2).Height(20);
					if(report.PrintColorKey && report.Highlighters.Count > 0)
					{
						ReportExtensions.HighlighterColorKeyColumn(cell.AlignCenter().ScaleToFit(), colorKey, report);
					}

					// Shows "current / total"; QuestPDF fills in both numbers when it lays out the
					// pages.
					r.ConstantItem(60).PaddingTop(2).AlignRight().Text(t =>
					{
						t.CurrentPageNumber().Bold();
						t.Span(" / ").Bold();
						t.TotalPages().Bold();
					});
				});
		}

		/// <summary>
		/// Legacy footer. Its text is white because it sits on the gray bottom band drawn by the
		/// legacy background. isCondensed only changes the bottom padding of the page-number text,
		/// 15 rather than 14, to match the condensed footer background.
		/// </summary>
		internal static void FooterLegacyTranscript(this PageDescriptor page, HighlighterColorKeyInfo colorKey, TranscriptReport report, bool isCondensed)
		{
			page.Footer()
				.DefaultTextStyle(t => t.FontSize(10).FontFamily("Arial").FontColor("FFF"))
				.Row(r =>
				{
					IContainer cell = r.RelativeItem().Height(20).PaddingLeft(16);
					if(report.PrintColorKey && report.Highlighters.Count > 0)
					{
						// In this style the colour key is aligned left rather than centred, and it
						// is scaled to fit within the 20-pt cell height.
						ReportExtensions.HighlighterColorKeyColumn(cell.AlignLeft().ScaleToFit(), colorKey, report);
					}

					float paddingBottom = isCondensed ? 15 : 14;
					r.AutoItem().PaddingBottom(paddingBottom).PaddingRight(24).AlignRight().Text(t =>
					{
						t.Span("Page ").Bold();
						t.CurrentPageNumber().Bold();
						t.Span("/").Bold();
						t.TotalPages().Bold();
					});
				});
		}

		/// <summary>
		/// Width used for both the line-number column and the prefix column. It is scaled by
		/// linesScaleFactor, so condensed pages use 15 pt.
		/// </summary>
		const float LINE_NUMBER_COLUMN_WIDTH = 30;

		/// <summary>
		/// Adds one QuestPDF page descriptor per deposition. Its content column stacks every
		/// transcript page of that deposition, and QuestPDF carries them across physical pages. The
		/// background and footer are chosen by style and repeat on every physical page.
		/// </summary>
		internal static IDocumentContainer StandardTranscriptPages(this IDocumentContainer c, TranscriptReport report)
		{
			foreach(TranscriptReportDeposition d in report.Depositions)
			{
				// The colour key is rebuilt for each deposition from the report-wide highlighter
				// list.
				HighlighterColorKeyInfo colorKey = new HighlighterColorKeyInfo(report.Highlighters.AsReadOnlyArray());

				c = c.Page(page =>
				{
					if(report.Style == ReportStyle.Legacy)
					{
						// Background layer
						page.Background()
							.PaddingVertical(36)
							.PaddingHorizontal(36)
							.Canvas(DrawPageBorderLegacy);

						// Footer
						page.FooterLegacyTranscript(colorKey, report, false);
					}
					else
					{
						// Footer
						page.Footer(colorKey, report);
					}

					page.SetPageDefaults();

					page.Content()
						.Column(cc =>
						{
							// Transcript page indexes run from 0 to PageCount - 1.
							// TranscriptPageContent adds PageLineRange.BeginPage to turn an index
							// into a page number.
							for(int pageCount = d.PageLineRange.PageCount, pageIndex = 0; pageIndex < pageCount; pageIndex++)
							{
								cc.TranscriptPageContent(pageIndex, false, d, report);
							}
						})
						;
				});
			}

			return c;
		}

		/// <summary>
		/// Adds the condensed pages. When IsFirstPageFull is set, the first deposition's first
		/// transcript page gets a full-size page of its own, drawn as on standard pages. All
		/// remaining transcript pages of each deposition then go into four-page grids on one
		/// further page descriptor.
		/// </summary>
		internal static IDocumentContainer CondensedTranscriptPages(this IDocumentContainer c, TranscriptReport report)
		{
			foreach(TranscriptReportDeposition d in report.Depositions)
			{
				HighlighterColorKeyInfo colorKey = new HighlighterColorKeyInfo(report.Highlighters.AsReadOnlyArray());

				// Only the first deposition in report.Depositions can have its opening page
				// printed full size.
				bool isFirstPageFull = report.IsFirstPageFull && d == report.Depositions[0];
				if(isFirstPageFull)
				{
					c = c.Page(p =>
					{
						if(report.Style == ReportStyle.Legacy)
						{
							// Background layer
							p.Background()
								.PaddingVertical(36)
								.PaddingHorizontal(36)
								.Canvas(DrawPageBorderLegacy);

							// Footer
							p.FooterLegacyTranscript(colorKey, report, false);
						}
						else
						{
							// Footer
							p.Footer(colorKey, report);
						}

						p.SetPageDefaults();

						p.Content()
							.Column(cc =>
							{
								cc.TranscriptPageContent(0, false, d, report);
							})
							;
					});
				}

				// Starts at index 1 when index 0 was already printed full size. Example: 10 pages
				// with a full first page give grids starting at 1, 5 and 9. The last grid holds
				// only index 9, because indexes 10 to 12 are at or beyond the page count.
				int transcriptPageIndex = isFirstPageFull ? 1 : 0, transcriptPageCount = d.PageLineRange.PageCount;
				c = c.Page(p =>
				{
					// Height given to each four-page grid. Legacy reduces it from 718 to 708 to
					// leave room for its footer background.
					int contentHeight = 718;

					p.SetPageDefaults();

					if(report.Style == ReportStyle.Legacy)
					{
						// Condensed legacy sheets draw only the gray footer band on the page
						// background. Each grid cell draws its own frame with
						// DrawCondensedPageBorderLegacy.
						p.Background()
							.PaddingTop(26)
                            .PaddingHorizontal(36)
							.PaddingBottom(36)
                            .Canvas(DrawPageFooterBackgroundLegacy);

						// Footer
						p.FooterLegacyTranscript(colorKey, report, true);
						contentHeight = 708;
					}
					else
					{
						// Footer
						p.Footer(colorKey, report);
					}

					p.Content()
						.Column(cc =>
						{
							// Each call places up to four transcript pages, so the index moves
							// forward by 4 per grid.
							while(transcriptPageIndex < transcriptPageCount)
							{
								cc.CondensedTranscriptPages(contentHeight, transcriptPageIndex, d, report);
								transcriptPageIndex += 4;
							}
						})
						;
				});
			}

			return c;
		}

		/// <summary>
		/// Places up to four transcript pages in two rows of two cells. For the Condensed report
		/// type the order is column-first: TL=i, BL=i+1, TR=i+2, BR=i+3. Otherwise it is row-first:
		/// TL=i, TR=i+1, BL=i+2, BR=i+3. A cell whose index is at or beyond the deposition's page
		/// count is left blank but keeps its size, so the grid shape holds on the last sheet.
		/// </summary>
		internal static void CondensedTranscriptPages(this ColumnDescriptor c, float availableHeight, int transcriptPageIndex, TranscriptReportDeposition deposition, TranscriptReport report) // Condensed
		{
			bool isColumnFirst = report.ReportType == TranscriptReportType.Condensed;
			int transcriptPageCount = deposition.PageLineRange.PageCount;

			int indexTL = transcriptPageIndex;
			int indexTR = isColumnFirst ? indexTL + 2 : indexTL + 1;
			int indexBL = isColumnFirst ? indexTL + 1 : indexTL + 2;
			int indexBR = transcriptPageIndex + 3;

			float transcriptsBorderThickness = 10;
			// Example: availableHeight 718 gives cellHeight (718 - 10) / 2 = 354. The top row item
			// is 364 tall including its 10-pt top gap, and the bottom row is 354, so the total is
			// 718.
			float cellHeight = (availableHeight - transcriptsBorderThickness) / 2;
			c.Item().Height(cellHeight+transcriptsBorderThickness).PaddingTop(transcriptsBorderThickness).Row(r =>
			{
				IContainer leftCell = r.RelativeItem().Height(cellHeight);
				if(indexTL < transcriptPageCount)
				{
					if(report.Style == ReportStyle.Legacy)
					{
						// In the legacy style the frame is a background layer. The primary layer
						// holds the page content and decides the cell's size.
						leftCell.Layers(l =>
						{
							l.Layer().Canvas(DrawCondensedPageBorderLegacy);
							l.PrimaryLayer().Column(ccc =>
							{
								ccc.TranscriptPageContent(indexTL, true, deposition, report);
							})
							;
						});
					}
					else
					{
						// The modern style uses a plain 1-pt gray border in place of the drawn
						// frame.
						leftCell.Border(1)
						.BorderColor("#999")
						.Column(ccc =>
						{
							ccc.TranscriptPageContent(indexTL, true, deposition, report);
						})
						;
					}
				}

				IContainer rightCell = r.RelativeItem().Height(cellHeight);
				if(indexTR < transcriptPageCount)
				{
					if(report.Style == ReportStyle.Legacy)
					{
						rightCell.Layers(l =>
						{
							l.Layer().Canvas(DrawCondensedPageBorderLegacy);
							l.PrimaryLayer().Column(ccc =>
							{
								ccc.TranscriptPageContent(indexTR, true, deposition, report);
							})
							;
						});
					}
					else
					{
						rightCell.Border(1)
						.BorderColor("#999")
						.Column(ccc =>
						{
							ccc.TranscriptPageContent(indexTR, true, deposition, report);
						})
						;
					}
				}
			});

			// The bottom row has no top padding; the 10-pt gap appears only above the top row.
			c.Item().Height(cellHeight).Row(r =>
			{
				IContainer leftCell = r.RelativeItem().Height(cellHeight);
				if(indexBL < transcriptPageCount)
				{
					if(report.Style == ReportStyle.Legacy)
					{
						leftCell.Layers(l =>
						{
							l.Layer().Canvas(DrawCondensedPageBorderLegacy);
							l.PrimaryLayer().Column(ccc =>
							{
								ccc.TranscriptPageContent(indexBL, true, deposition, report);
							})
							;
						});
					}
					else
					{
						leftCell.Border(1)
						.BorderColor("#999")
						.Column(ccc =>
						{
							ccc.TranscriptPageContent(indexBL, true, deposition, report);
						})
						;
					}
				}

				IContainer rightCell = r.RelativeItem().Height(cellHeight);
				if(indexBR < transcriptPageCount)
				{
					if(report.Style == ReportStyle.Legacy)
					{
						rightCell.Layers(l =>
						{
							l.Layer().Canvas(DrawCondensedPageBorderLegacy);
							l.PrimaryLayer().Column(ccc =>
							{
								ccc.TranscriptPageContent(indexBR, true, deposition, report);
							})
							;
						});
					}
					else
					{
						rightCell.Border(1)
						.BorderColor("#999")
						.Column(ccc =>
						{
							ccc.TranscriptPageContent(indexBR, true, deposition, report);
						})
						;
					}
				}
			});
		}

		/// <summary>
		/// Smaller frame for a single condensed cell, with radius 15. The white panel starts 12
		/// below the top and runs to the bottom edge, so gray shows only as the top band behind the
		/// cell's white header text.
		/// </summary>
		internal static void DrawCondensedPageBorderLegacy(this SKCanvas canvas, Size size)
		{
			// Transcript pages require a decorative border
			float borderRadius = 15;
			using(SKPaint fillPaint = new SKPaint { Color = SKColors.DimGray, IsAntialias = true })
			{
				canvas.DrawRoundRect(0, 0, size.Width, size.Height, borderRadius, borderRadius, fillPaint);
				using(SKPaint strokePaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true })
				{
					canvas.DrawRoundRect(0, 0, size.Width, size.Height, borderRadius, borderRadius, strokePaint);
					float borderTop = 12;
					using(SKPaint innerFillPaint = new SKPaint { Color = SKColors.White, IsAntialias = true })
					{
						canvas.DrawRoundRect(0, borderTop, size.Width, size.Height - borderTop, borderRadius, borderRadius, innerFillPaint);
						using(SKPaint innerStrokePaint = new SKPaint { Color = SKColors.Black, IsStroke = true, StrokeWidth = 1, IsAntialias = true })
						{
							canvas.DrawRoundRect(0, borderTop, size.Width, size.Height - borderTop, borderRadius, borderRadius, innerStrokePaint);
						}
					}
				}
			}

		}

		/// <summary>
		/// Draws only the legacy footer band. The gray rounded rect covers the bottom 53 pt (30 +
		/// 23). A white rounded rect runs from 63 pt above the bottom to 23 pt above it, covering
		/// the band's upper part. This leaves a 23-pt gray strip at the bottom whose upper edge
		/// curves with the white rect's 15-pt corners.
		/// </summary>
		internal static void DrawPageFooterBackgroundLegacy(this SKCanvas canvas, Size size)
		{
			// Transcript pages require a decorative border at the bottom
			float borderRadius = 30;
			float contraction = 23;
			float topAdjustment = borderRadius+contraction;
			float bottomBorderRadius = 20;
			float stubLineBorderRadius = 15;
			using(SKPaint fillPaint = new SKPaint { Color = SKColors.DimGray, IsAntialias = true })
			{
				canvas.DrawRoundRect(0, size.Height-topAdjustment, size.Width, topAdjustment, bottomBorderRadius, bottomBorderRadius, fillPaint);
				using(SKPaint innerFillPaint = new SKPaint { Color = SKColors.White, IsAntialias = true })
				{
					canvas.DrawRoundRect(0, size.Height - topAdjustment - 10, size.Width, borderRadius + 10, stubLineBorderRadius, stubLineBorderRadius, innerFillPaint);
				}
			}
		}

		/// <summary>
		/// Renders one transcript page into column c: a header with date, name and page number,
		/// then one row per line with highlighter boxes, line number, optional prefix and text.
		/// isCondensed scales the header by 0.75 and the lines by 0.5 and adds 4-pt side padding.
		/// </summary>
		internal static void TranscriptPageContent(this ColumnDescriptor c, int transcriptPageIndex, bool isCondensed, TranscriptReportDeposition deposition, TranscriptReport report)
		{
			float headerScaleFactor = (isCondensed ? 0.75f : 1f);
			float linesScaleFactor = (isCondensed ? 0.5f : 1f);
			float pagePaddingLeft = (isCondensed ? 4f : 0f);
			float pagePaddingRight = (isCondensed ? 4f : 0f);
			float pagePaddingVertical = 16f;
			float lineFontSizeDividend = 370;
			float lineSpacing = 1.2f;
			float headerFontSizeBase = 9;
			string fontFamily = "Source Sans Pro";

			// Legacy adds room on the right (24, or 12 when condensed) and on top and bottom (4,
			// or 2), switches to Arial and uses looser 1.5 line spacing.
			if(report.Style == ReportStyle.Legacy)
			{
				pagePaddingRight += 24 * linesScaleFactor;
				pagePaddingVertical += 4 * linesScaleFactor;
				fontFamily = "Arial";
				lineSpacing = 1.5f;
				headerFontSizeBase = 10;
			}

			c.Item().Extend().ScaleToFit().Column(cc =>
			{
				// Example: BeginPage 5 and transcriptPageIndex 2 give page 7.
				int pageNumber = deposition.PageLineRange.BeginPage + transcriptPageIndex;

				PageLine beginPageLine = new PageLine(pageNumber, 1);
				int beginLineIndex = deposition.Lines.FindLineIndex(beginPageLine);
				if(beginLineIndex < 0)
				{
					return;
				}

				// Collects consecutive lines while they stay on this page. This depends on
				// deposition.Lines being ordered by page and line.
				IReadOnlyArray<TranscriptReportLine> lines = deposition.Lines.Skip(beginLineIndex)
					.TakeWhile(l => l.Line.Page == pageNumber)
					.ToReadOnly();
				int lineCount = lines.Count;
				// The font is sized as if there were at least 22 lines, so a short page uses the
				// same size as a 22-line page rather than larger text.
				if(lines.Count < 22)
				{
					lineCount = 22;
				}

				// Examples: 25 lines, standard modern: 370 / 25 = 14.8 pt, or 13.32 pt in legacy.
				// 10 lines, condensed: 370 / 22 * 0.5 ≈ 8.41 pt.
				float lineFontSize = lineFontSizeDividend / lineCount * linesScaleFactor;
				if(report.Style == ReportStyle.Legacy)
				{
					lineFontSize *= 0.9f;
				}

				Log.DebugOut($"[trascript report] {lines.Count} lines at {lineFontSize} pt");

				// Half of the extra leading goes above and half below each line. Example: 14.8 pt
				// at spacing 1.2 gives (17.76 - 14.8) / 2 = 1.48 pt each side.
				float linePaddingVertical = (lineSpacing * lineFontSize - lineFontSize) / 2;
				TextStyle headerStyle = new TextStyle().FontFamily(fontFamily).FontSize(headerFontSizeBase * headerScaleFactor);
				TextStyle normalStyle = new TextStyle().FontFamily(fontFamily).FontSize(lineFontSize);
				TextStyle boldStyle = new TextStyle().FontFamily(fontFamily).FontSize(lineFontSize).Bold();

				// The two legacy headers use white text and top offsets that place them on the
				// gray top band of the frame. The modern header is dark text above a gray rule.
				if(report.Style == ReportStyle.Legacy && !isCondensed)
				{
					cc.Item().AlignTop().PaddingLeft(pagePaddingLeft).PaddingRight(pagePaddingRight).PaddingTop(13.5f).Row(r =>
					{
						r.AutoItem().PaddingLeft(36).Text(deposition.Date.ToTranscriptDateTimeString(false)).Style(headerStyle).Bold().FontColor("#FFF");
						r.RelativeItem().AlignCenter().Text(deposition.Name).Style(headerStyle).Bold().FontColor("#FFF");
						r.AutoItem().PaddingRight(18).Text("Page " + pageNumber).Style(headerStyle).Bold().FontColor("#FFF");
					});
				}
				else if(report.Style == ReportStyle.Legacy && isCondensed)
				{
					cc.Item().AlignTop().PaddingLeft(pagePaddingLeft + 4).PaddingRight(pagePaddingRight + 4).PaddingTop(1).Row(r =>
					{
						r.AutoItem().PaddingLeft(8).Text(deposition.Date.ToTranscriptDateTimeString(false)).Style(headerStyle).FontColor("#FFF");
						r.RelativeItem().AlignCenter().Text(deposition.Name).Style(headerStyle).Bold().FontColor("#FFF");
						r.AutoItem().PaddingRight(4).Text("Page " + pageNumber).Style(headerStyle).FontColor("#FFF");
					});
				}
				else
				{
					// Header
					cc.Item().AlignTop().PaddingLeft(pagePaddingLeft).PaddingRight(pagePaddingRight).BorderBottom(1).BorderColor("#999").Row(r =>
					{
						r.AutoItem().Text(deposition.Date.ToTranscriptDateTimeString(false)).Style(headerStyle);
						r.RelativeItem().AlignCenter().Text(deposition.Name).Style(headerStyle).Bold();
						r.AutoItem().Text("Page " + pageNumber).Style(headerStyle);
					});
				}

				// Content
				cc.Item().Extend().PaddingLeft(pagePaddingLeft).PaddingRight(pagePaddingRight).PaddingTop(pagePaddingVertical * linesScaleFactor).PaddingBottom(pagePaddingVertical * linesScaleFactor+1).AlignTop().Column(ccc =>
				{
					// A single buffer with one slot per highlighter index, reused for every line.
					// TryGetHighlighterColors clears it before filling it.
					string[] colors = new string[deposition.HighlighterCount];
					foreach(TranscriptReportLine line in lines)
					{
						ccc.Item().PaddingLeft(8 * linesScaleFactor).Row(r =>
						{
							// Highlighter box
							int highlighterCount = deposition.HighlighterCount;
							float highlighterColumnWidth = 20;
							// Examples: 3 highlighters give 5-wide boxes in a 20 column with 5
							// spare (2.5 per side). 5 give 4-wide boxes filling 20. 8 give max(3,
							// 2.5) = 3-wide boxes in a 24 column with no spare. Each box is inset
							// by 30% of its width on each side.
							float boxWidth = (highlighterCount <= 4) ? 5 : (Math.Max(3, highlighterColumnWidth / highlighterCount));
							float columnWidth = (highlighterCount <= 4) ? (highlighterColumnWidth) : (boxWidth * highlighterCount);
							float padding = Math.Max(0, columnWidth - boxWidth * highlighterCount);
							float boxPadding = 0.3f * boxWidth;
							// A line without highlighters gets one blank cell of the same
							// columnWidth. Its width matches padding plus the boxes, so the text
							// stays aligned on every line.
							if(line.TryGetHighlighterColors(colors, report))
							{
								if(padding > 0)
								{
									r.ConstantItem(padding/2);
								}
								foreach(string? color in colors)
								{
									var box = r.ConstantItem(boxWidth).PaddingHorizontal(boxPadding);
									// Empty slots stay blank, so each highlighter keeps its own
									// fixed position, given by its index, on every line.
									if(color != null)
									{
										box.Background(color);
									}
								}
								if(padding > 0)
								{
									r.ConstantItem(padding/2);
								}
							}
							else
							{
								r.ConstantItem(columnWidth);
							}

							// With HighlightDesignationText on, the line number, prefix and text
							// sit in bold on a background of the primary highlighter's colour. The
							// colour's luminance is raised to at least MinHighlightLightness.
							if(report.HighlightDesignationText && line.PrimaryHighlighter != null)
							{
								Color highlightColor = line.PrimaryHighlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
								highlightColor = highlightColor.SetLuminance(Math.Max(highlightColor.Luminance, report.MinHighlightLightness));

								// Highlighted line
								r.AutoItem().PaddingVertical(linePaddingVertical).PaddingLeft(8).Background(highlightColor.Hex).PaddingRight(6 * linesScaleFactor).Row(rr =>
								{
									rr.ConstantItem(LINE_NUMBER_COLUMN_WIDTH * linesScaleFactor).PaddingRight(10 * linesScaleFactor).AlignRight().Text(line.Line.Line.ToString()).Style(boldStyle);
									IContainer prefixBox = rr.ConstantItem(LINE_NUMBER_COLUMN_WIDTH * linesScaleFactor);
									if(line.Line.IsPrefixed)
									{
										prefixBox.AlignCenter().Text(line.Line.Prefix + ".").Style(boldStyle);
									}
									rr.AutoItem().Text(line.Line.Text).Style(boldStyle);
								});
							}
							else
							{
								// Otherwise, use regular text
								TextStyle style = line.PrimaryHighlighter != null ? boldStyle : normalStyle;

								// Line number column
								r.ConstantItem(8);

								// Line reference
								r.ConstantItem(LINE_NUMBER_COLUMN_WIDTH * linesScaleFactor).PaddingVertical(linePaddingVertical).PaddingRight(10 * linesScaleFactor).AlignRight().Text(line.Line.Line.ToString()).Style(style);

								// Prefix
								IContainer prefixBox = r.ConstantItem(LINE_NUMBER_COLUMN_WIDTH * linesScaleFactor);
								if(line.Line.IsPrefixed)
								{
									prefixBox.PaddingVertical(linePaddingVertical).AlignCenter().Text(line.Line.Prefix + ".").Style(style);
								}

								// Text
								r.RelativeItem().PaddingVertical(linePaddingVertical).Text(line.Line.Text).Style(style);
							}
						});
					}
				});
			});
		}

		/// <summary>
		/// Returns false and leaves colors untouched when the line has no highlighters. Otherwise
		/// it nulls every slot and writes each highlighter's constrained hex colour at its Index.
		/// Every Index must be below colors.Length, or the array access throws. If two highlighters
		/// share an index, the later one wins.
		/// </summary>
		internal static bool TryGetHighlighterColors(this TranscriptReportLine line, string?[] colors, TranscriptReport report)
		{
			if(line.Highlighters == null || !line.Highlighters.Any())
				return false;

			for(int i = 0; i < colors.Length; i++)
			{
				colors[i] = null;
			}

			foreach(ReportHighlighterSummary highlighter in line.Highlighters)
			{
				colors[highlighter.Index] = highlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness).Hex;
			}

			return true;
		}

		/// <summary>
		/// Binary search over the whole array. lines must be sorted ascending by PageLine. An empty
		/// array gives endIndex -1, so the result is -1.
		/// </summary>
		internal static int FindLineIndex(this IReadOnlyArray<TranscriptReportLine> lines, PageLine pageLine)
		{
			return FindLineIndex(lines, pageLine, 0, lines.Count-1);
		}
		internal static int FindLineIndex(this IReadOnlyArray<TranscriptReportLine> lines, PageLine pageLine, int beginIndex, int endIndex)
		{
			int count = endIndex - beginIndex;
			if(count < 0)
			{
				return -1;
			}

			// Ranges of at most four entries are scanned linearly, skipping null entries.
			if(count <= 3)
			{
				// Linear search
				for(int i = beginIndex; i <= endIndex; i++)
				{
					TranscriptReportLine line = lines[i];
					if(line != null && line.Line.PageLine == pageLine)
					{
						return i;
					}
				}

				return -1;
			}

			// Example: range 0 to 9 gives middle 4. If that entry is after the target, the search
			// continues on 0 to 3, which is scanned linearly.
			int middleIndex = (endIndex + beginIndex) / 2;
			TranscriptReportLine middleLine = lines[middleIndex];
			if(middleLine.Line.PageLine == pageLine)
			{
				return middleIndex;
			}
			else if(middleLine.Line.PageLine > pageLine)
			{
				return FindLineIndex(lines, pageLine, beginIndex, middleIndex-1);
			}

			return FindLineIndex(lines, pageLine, middleIndex+1, endIndex);
		}
	}
}
