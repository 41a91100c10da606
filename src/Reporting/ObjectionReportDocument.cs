/*
 * Lays out an objection report as QuestPDF landscape-letter pages: a cover page and a content page
 * whose body is a table of deposition headers, transcript text and designation blocks, with their
 * objections, responses and rulings beside them. Designations and counters report columns each
 * take two table columns (a page:line label and the text), and GetTableColumnNumber maps a report
 * column to its 1-based table column. ObjectionsTable walks the report elements in order and asks
 * GetCurrentRow for each element's start row. It writes the element and stores the rows used back
 * on the element as VerticalRange, which later elements read to place themselves. Objections,
 * responses and rulings are cells that span the rows of the designation block they belong to.
 */
using OblaRo.Drawing;
using OblaRo.IO;
using OblaRo.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace OblaRo.Reporting;

public static class ObjectionReportDocumentExtensions {
	/// <summary>
	/// The content page has a one-line header, a page-number footer, the objections table, and then
	/// a top-bordered summary row listing the highlighter colours.
	/// </summary>
	internal static IDocumentContainer ObjectionReportPage(this IDocumentContainer container, ObjectionReport report) {
		return container.Page(page => {
			page.Size(PageSizes.Letter.Landscape());
			page.MarginHorizontal(36);
			page.MarginVertical(26);
			page.DefaultTextStyle(t => t.FontFamily("Source Sans Pro").FontSize(10));
			page.Header(report);
			page.Footer(report);
			page.Content().Column(c => {
				c.Item().ObjectionsTable(report);
				c.Item().BorderTop(1).BorderColor("#CCC").Row(r => {
					r.RelativeItem().PaddingTop(30).AlignCenter().SummaryRow(report);
				});
			});
		});
	}

	internal static void Header(this PageDescriptor page, ObjectionReport report) {
		page.Header().BorderBottom(1).BorderColor("#999").AlignCenter().Text(report.PageHeader).FontSize(10).Bold();
	}

	/// <summary>
	/// The empty 60pt left slot matches the 60pt right slot, which keeps the flexible middle spacer
	/// centred; the right slot shows "current / total" page numbers in bold.
	/// </summary>
	internal static void Footer(this PageDescriptor page, ObjectionReport report) {
		page.Footer()
			.BorderTop(1).BorderColor("#999")
			.DefaultTextStyle(t => t.FontSize(9).FontFamily("Source Sans Pro"))
			.Row(r => {
				r.ConstantItem(60);
				r.RelativeItem().PaddingTop(2).Height(20);
				r.ConstantItem(60).PaddingTop(2).AlignRight().Text(t => {
					t.CurrentPageNumber().Bold();
					t.Span(" / ").Bold();
					t.TotalPages().Bold();
				});
			});
	}

	/// <summary>
	/// The cover page puts the title, the grey report name and the subtitle in the header. Its
	/// footer holds the logo from the asset path and the cover ID, and its body is the summary row
	/// scaled to fit the page.
	/// </summary>
	internal static IDocumentContainer CoverPage(this IDocumentContainer container, ObjectionReport report) {
		return container.Page(page => {
			page.Size(PageSizes.Letter.Landscape());
			page.MarginHorizontal(54);
			page.MarginVertical(36);
			page.DefaultTextStyle(t => t.FontFamily("Source Sans Pro").FontSize(10));

			page.Header().Column(c => {
				c.Item().PaddingTop(12).PaddingBottom(4).Text(report.CoverPage.Title).LineHeight(0.85f).FontSize(32).Bold();
				c.Item().PaddingTop(5).Text(report.ReportName).FontSize(20).FontColor("#999");
				c.Item().PaddingTop(5).Text(report.CoverPage.Subtitle).FontSize(20);
			});

			page.Footer().Row(r => {
				r.RelativeItem().MaxHeight(48).Image(report.Paths.GetAssetPath("oblaro-blacktext.png"), ImageScaling.FitArea);
				r.RelativeItem().AlignRight().AlignBottom().PaddingBottom(8).Text("ID: " + report.CoverPage.Id).Bold();
			});

			page.Content().ScaleToFit().AlignMiddle().AlignCenter().PaddingBottom(30)
				.SummaryRow(report);
		});
	}

	/// <summary>
	/// Builds a 360pt-wide column that lists each highlighter name under "Colors:", between two
	/// thin rules. When the report has no highlighters, the column stays empty.
	/// </summary>
	internal static void SummaryRow(this IContainer container, ObjectionReport report) {
		container.Row(row => {
			row.ConstantItem(360).Column(c => {
				c.Spacing(40);
				if (report.Highlighters.Any()) {
					c.Item().AlignCenter().Row(r => {
						r.AutoItem().Column(cc => {
							cc.Item().PaddingBottom(1).AlignCenter().Text("Colors:").FontSize(12);
							cc.Item().Height(2).PaddingBottom(2).BorderColor("#000").BorderTop(1);
							foreach (var highlighter in report.Highlighters) {
								// Each name is drawn in its highlighter colour, with perceived
								// brightness capped at MaxPerceivedTextLightness so that very
								// light colours do not fade as text.
								var foregroundColor = highlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
								cc.Item().AlignCenter().Text(highlighter.Name).FontSize(12).FontColor(foregroundColor.Hex);
							}
							cc.Item().Height(2).PaddingTop(2).BorderColor("#000").BorderTop(1);
						});
					});
				}
			});
		});
	}

	/// <summary>
	/// Elements are written strictly in report order, because GetCurrentRow reads the VerticalRange
	/// of earlier elements, which is set at the bottom of this loop.
	/// </summary>
	internal static void ObjectionsTable(this IContainer c, ObjectionReport report) {
		c.Table(table => {
			_ = AddColumns(table, report);

			// Starting lastRange at (0, 0) makes the first body row 1; QuestPDF table rows are
			// 1-based, and the header is defined separately in AddColumns.
			var lastRange = new RangeI(0, 0);
			var tableElementIndex = 0;
			var currentRow = (uint) (lastRange.End + 1);
			ReportElement? lastElement = null;
			foreach (var el in report.Elements) {
				var row = GetCurrentRow(currentRow, tableElementIndex, report.Elements, report);
				switch (el) {
					case ObjectionReportDesignations designations: {
						// A designation block gets a top rule only when it is not the first
						// element. It must also follow transcript text, or follow an
						// ObjectionReportDesignation in a different column.
						var showDesignationsStart = designations.Index > 0 && lastElement is ObjectionReportTranscriptText;
						var showDesignationsMiddle = designations.Index > 0
													&& lastElement is ObjectionReportDesignation objRow
													&& objRow.Column != designations.Column;
						// The negated part rules out a previous ObjectionReportDesignation in the
						// same column, so a border is drawn only when one of the two flags above
						// holds.
						var showTopBorder = !(designations.Index > 0
							&& (lastElement as ObjectionReportDesignation)?.Column == designations.Column)
							&& (showDesignationsMiddle || showDesignationsStart);
						lastRange = WriteDesignations(table, designations, row, showTopBorder, report);
						break;
					}

					case ObjectionReportDepositionHeader header: {
						var column = GetTableColumnNumber(header.Column, report);
						lastRange = WriteDepositionHeader(table, header, column, row);
						break;
					}

					case ObjectionReportTranscriptText text: {
						var column = GetTableColumnNumber(text.Column, report);
						lastRange = WriteTranscriptText(table, text, column, row, Drawing.Colors.Black, false);
						break;
					}
				}

				// GetCurrentRow uses this range to place later elements, so every element must get
				// one, even when lastRange is unchanged from the previous element.
				el.VerticalRange = lastRange;
				tableElementIndex++;
				lastElement = el;
			}
		});
	}

	/// <summary>
	/// Sizes the table columns so that they fill the page width. Designations and counters label
	/// columns are fixed at 84pt; their text column weighs 1.5 and every other column weighs 1. For
	/// example, Designations, Objections and Responses give 4 table columns: 84, then 1.5/3.5·636 ≈
	/// 272.6, then ≈181.7 twice, for a total of 720.
	/// </summary>
	private static int AddColumns(TableDescriptor t, ObjectionReport report) {
		int colCount = report.Columns.Select(c => GetColumnSpan(c)).Sum();

		// Use fixed sizes for some columns, like Designations and Counters
		// type stuff, to give more space to the text
		const float textColumnWeight = 1.5f;
		var fixedWidths = new float[colCount];
		var widths = new float[colCount];
		// 720pt is the 792pt width of a landscape letter page less the two 36pt margins set in
		// ObjectionReportPage.
		var total = 720f;
		foreach (var el in report.Columns) {
			var col = GetTableColumnNumber(el, report) - 1;
			if (el is DesignationsColumn || el is CountersColumn) {
				fixedWidths[col] = 84;
				// col + 1 is the text half of a two-column span, so it gets the heavier weight
				// instead of a fixed width.
				widths[col + 1] = textColumnWeight;
				total -= fixedWidths[col];
			} else {
				widths[col] = 1;
			}
		}

		float divisor = widths.Sum();
		// Only slots that have no fixed width get a share of what remains after the fixed widths
		// are taken out.
		for (int x = 0; x < fixedWidths.Length; x++)
			if (fixedWidths[x] == 0)
				fixedWidths[x] = (widths[x] / divisor) * total;

		// Column definitions
		t.ColumnsDefinition(cc => {
			foreach (float f in fixedWidths)
				cc.ConstantColumn(f);
		});

		t.Header(h => {
			ObjectionReportColumn lastColumn = report.Columns.Last();
			foreach (ObjectionReportColumn col in report.Columns) {
				// Spaces out the upper-cased title letter by letter, so "Ruling" becomes "R U L I
				// N G"; Trim removes the trailing space left by Aggregate.
				string header = col.Header
					.ToUpper()
					.Aggregate(string.Empty, (j, i) => j + i + ' ')
					.Trim();

				var headerContainer = h.Cell().ColumnSpan((uint) GetColumnSpan(col))
					.PaddingBottom(1);
				// Every header cell except the last gets a right border, which draws dividers
				// between the headers and none at the table edge.
				if (col != lastColumn)
					headerContainer = headerContainer.BorderRight(1);
				headerContainer.BorderHorizontal(1)
					.BorderColor("#999")
					.Padding(2)
					.AlignCenter().Text(header)
					.FontSize(9).FontColor("#999").Bold();
			}
		});
		return 5;
	}

	/// <summary>
	/// Writes one row: the page:line span from the first segment's first line to the last segment's
	/// last line, then the deposition ID in the next column. Segments must not be empty, because
	/// First and Last throw on an empty sequence.
	/// </summary>
	private static RangeI WriteDepositionHeader(TableDescriptor table, ObjectionReportDepositionHeader el, uint column, uint row) {
		var depo = el.Deposition;
		var firstPgLn = el.Segments.First().Limit.FirstPageLine;
		var lastPgLn = el.Segments.Last().Limit.LastPageLine;
		var text = $"{firstPgLn} - {lastPgLn}";
		table.Cell().Row(row).Column(column)
			.PaddingVertical(1).AlignCenter().Text(text).Bold();
		table.Cell().Row(row).Column(column + 1)
			.PaddingVertical(1).Text(depo.Id).Bold();
		return new RangeI((int) row, (int) row);
	}

	/// <summary>
	/// Uses the same one-row layout as WriteDepositionHeader, but takes the page:line span directly
	/// from pgLnRange.
	/// </summary>
	private static RangeI WriteDesignationHeader(TableDescriptor table, Deposition depo, PageLineRange pgLnRange, uint column, uint row) {
		var text = $"{pgLnRange.Begin} - {pgLnRange.End}";
		table.Cell().Row(row).Column(column)
			.PaddingVertical(1).AlignCenter().Text(text).Bold();
		table.Cell().Row(row).Column(column + 1)
			.PaddingVertical(1).Text(depo.Id).Bold();
		return new RangeI((int) row, (int) row);
	}

	/// <summary>
	/// Writes one row per line, with the page:line label in column and the prefixed text in column
	/// + 1. For example, three lines from row 5 fill rows 5 to 7 and return (5, 7). With no lines
	/// it writes nothing and returns RangeI.Empty.
	/// </summary>
	private static RangeI WriteTranscriptText(TableDescriptor table, ObjectionReportTranscriptText el, uint column, uint row, Drawing.Color textColor, bool bold) {
		if (el.Lines.Count == 0)
			return RangeI.Empty;
		var startRow = row;
		var c = textColor.Hex;
		foreach (var txt in el.Lines) {
			var lblElem = table.Cell().Row(row).Column(column)
				.AlignCenter().Text(txt.PageLine.ToString()).FontColor(c);
			if (bold)
				lblElem.Bold();
			var desgElem = table.Cell().Row(row).Column(column + 1).PaddingRight(5)
				.Text(txt.PrefixedText).FontColor(c);
			if (bold)
				desgElem.Bold();
			row++;
		}
		return new RangeI((int) startRow, (int) row - 1);
	}

	/// <summary>
	/// Writes one designation block in this order: an optional rule row, a header row (skipped in
	/// side-by-side arrangement), the designation text rows, the objection cells spanning those
	/// rows, then a 3pt spacer row and a 1pt grey rule row. The returned range runs from startRow
	/// to the rule row, so the next element in the column starts below the rule.
	/// </summary>
	private static RangeI WriteDesignations(TableDescriptor table, ObjectionReportDesignations el, uint row, bool showTopBorder, ObjectionReport report) {
		var elColumn = GetTableColumnNumber(el.Column, report);
		var startRow = row;
		// In side-by-side arrangement, each designation line is drawn in bold and no header row is
		// written.
		bool lineNumbers = report.DesignationArrangement == DesignationArrangement.DesignationsSideBySide;
		bool designations = !lineNumbers;
		bool showRow = lineNumbers;
		// Collects the columns that a rule must cross: the designation's two columns, each
		// objections column whose ObjectingToColumnIndex points at this column, and the responses
		// and rulings columns that point at those objections columns.
		var linksColumns = new List<uint> { elColumn, elColumn + 1 };
		int reportColumnIndex = report.Columns.IndexOf(el.Column);
		foreach (var objectionCol in report.Columns.OfType<ObjectionsColumn>()
									.Where(c => c.ObjectingToColumnIndex == reportColumnIndex)) {
			int objectionColumnIndex = report.Columns.IndexOf(objectionCol);
			var outputColIndex = GetTableColumnNumber(objectionCol, report);
			linksColumns.Add(outputColIndex);
			// Handle response columns
			foreach (var r in report.Columns.OfType<ResponsesColumn>()
							 .Where(r => r.RespondingToColumnIndex == objectionColumnIndex)) {
				outputColIndex = GetTableColumnNumber(r, report);
				linksColumns.Add(outputColIndex);
			}
			// Handle ruling columns
			foreach (var r in report.Columns.OfType<RulingsColumn>()
							 .Where(r => r.RulingOnColumnIndex == objectionColumnIndex)) {
				outputColIndex = GetTableColumnNumber(r, report);
				linksColumns.Add(outputColIndex);
			}
		}
		// The top rule takes its own row, and startRow still points at it, so the objection cells
		// span the rule row too.
		if (showTopBorder) {
			foreach (var col in linksColumns)
				table.Cell().Row(row).Column(col).Height(1).Background("#CCC");
			row++;
		}

		if (designations) {
			row = (uint) WriteDesignationHeader(table, el.Deposition, el.PageLineRange, elColumn, row).End + 1;
		}

		foreach (var designation in el.Designations) {
			var textColor = designation.Highlighter.Color.ConstrainPerceivedBrightness(report.MaxPerceivedTextLightness);
			RangeI txtRange = WriteTranscriptText(table, designation, elColumn, row, textColor, showRow);
			// An empty designation leaves row unchanged, so the next designation starts on the
			// same row.
			if (!txtRange.IsEmpty || (designation == el.Designations.Last()))
				row = (uint) (txtRange.End + 1);
		}

		// At this point row is one past the last row written, so stepping back makes rowRangeEnd
		// the last content row.
		row--;
		uint rowRangeEnd = row;

		// Finally objections are added, because if they're on the designations, well we don't know
		// the range until after we've written the designations
		if (el.Objections.Any()) {
			RangeI cellRange = new((int)startRow, (int)rowRangeEnd);
			WriteObjections(table, el.Objections, cellRange, report);
		}

		row = rowRangeEnd + 1;
		// The spacer and rule are drawn only across the linked columns, so blocks in other columns
		// are not crossed.
		foreach (var col in linksColumns) {
			table.Cell().Row(row).Column(col).Height(3);
			table.Cell().Row(row + 1).Column(col).Height(1).Background("#CCC");
		}

		row++;

		return new RangeI((int) startRow, (int) row);
	}

	/// <summary>
	/// For each objections column, writes one cell that starts at rowRange.Begin and spans the
	/// block's rows, stacking every objection for that column. The responses and rulings gathered
	/// while building that cell are then written to their own columns over the same rows.
	/// </summary>
	private static void WriteObjections(TableDescriptor t, List<ObjectionReportObjection> elements, RangeI rowRange, ObjectionReport report) {
		if (elements.Count == 0)
			return;
		List<ObjectionReportResponse> responses = new();
		List<ObjectionReportRuling> rulings = new();
		foreach (var g in elements.GroupBy(e => e.Column)) {
			var reportColumn = g.Key;
			uint outputCol = GetTableColumnNumber(g.Key, report);
			Drawing.Color color = default;
			t.Cell().Row((uint) rowRange.Begin).Column(outputCol).RowSpan((uint) (rowRange.Length + 1))
				.PaddingTop(1).PaddingHorizontal(5)
				.Column(c => {
					// The lists are cleared for each column group, so a group passes on only its
					// own responses and rulings.
					responses.Clear();
					rulings.Clear();
					var last = g.Last();
					bool skipBottomPadding = !(g.Skip(1).Any());
					foreach (var el in g) {
						var format = el.Objection.Side == Party.Plaintiff
							? reportColumn.PlaintiffFormat
							: reportColumn.DefendantFormat;
						color = el.Objection.Side == Party.Plaintiff
							? reportColumn.PlaintiffColor
							: reportColumn.DefendantColor;
						// Fills the group placeholder with the objection's range, then splits on
						// the text placeholder. The first piece is drawn in bold as a prefix,
						// followed by the objection text. Pieces after the first are not drawn;
						// with RemoveEmptyEntries, a format that starts with the text placeholder
						// uses what follows it as the prefix.
						var str = format.Replace($"<{ObjectionReportFieldType.Objection_Group}>", el.Objection.Range.ToString());
						var parts = str.Split(new[] { $"<{ObjectionReportFieldType.Objection_Text}>" }, StringSplitOptions.RemoveEmptyEntries);
						// ShowEntire keeps each entry from splitting across a page break, and
						// ShowOnce stops it from being drawn again on a later page.
						IContainer elem = c.Item().ShowEntire().ShowOnce();
						// Entries other than the last in the group get a 10pt gap below them.
						if (el != last && !skipBottomPadding)
							elem = elem.PaddingBottom(10);
						elem.Text(
							text => {
								// Bolded part, i.e. "O:"
								var part1 = parts.FirstOrDefault();
								if (part1 != null)
									_ = text.Span(part1).Bold().FontColor(color.Hex);
								_ = text.Span(el.Objection.Text).FontColor(color.Hex);
							}
						);
						responses.AddRange(el.Responses);
						rulings.AddRange(el.Rulings);
					}
				});
			WriteResponses(t, responses, rowRange, report);
			WriteRulings(t, rulings, rowRange, report);
		}
	}

	/// <summary>
	/// Follows the same layout as WriteObjections, but uses the Response placeholders and writes
	/// nothing nested below.
	/// </summary>
	private static void WriteResponses(TableDescriptor t, List<ObjectionReportResponse> elements, RangeI rowRange, ObjectionReport report) {
		if (elements.Count == 0)
			return;

		foreach (var g in elements.GroupBy(e => e.Column)) {
			var reportColumn = g.Key;
			uint outputCol = GetTableColumnNumber(g.Key, report);
			Drawing.Color color = default;
			t.Cell().Row((uint) rowRange.Begin).Column(outputCol).RowSpan((uint) (rowRange.Length + 1))
				.PaddingTop(1).PaddingHorizontal(5)
				.Column(c => {
					var last = g.Last();
					bool skipBottomPadding = !(g.Skip(1).Any());
					foreach (var el in g) {
						var format = el.Response.Side == Party.Plaintiff
							? reportColumn.PlaintiffFormat
							: reportColumn.DefendantFormat;
						color = el.Response.Side == Party.Plaintiff
							? reportColumn.PlaintiffColor
							: reportColumn.DefendantColor;
						var str = format.Replace($"<{ObjectionReportFieldType.Response_Group}>", el.Response.Range.ToString());
						var parts = str.Split(new[] { $"<{ObjectionReportFieldType.Response_Text}>" }, StringSplitOptions.RemoveEmptyEntries);
						IContainer elem = c.Item().ShowEntire().ShowOnce();
						if (el != last && !skipBottomPadding)
							elem = elem.PaddingBottom(10);
						elem.Text(
							text => {
								// Bolded part, i.e. "O:"
								var part1 = parts.FirstOrDefault();
								if (part1 != null)
									_ = text.Span(part1).Bold().FontColor(color.Hex);
								_ = text.Span(el.Response.Text).FontColor(color.Hex);
							}
						);
					}
				});
		}
	}

	/// <summary>
	/// Follows the same layout as WriteObjections, but uses the Ruling placeholders and writes
	/// nothing nested below.
	/// </summary>
	private static void WriteRulings(TableDescriptor t, List<ObjectionReportRuling> elements, RangeI rowRange, ObjectionReport report) {
		if (elements.Count == 0)
			return;

		foreach (var g in elements.GroupBy(e => e.Column)) {
			var reportColumn = g.Key;
			uint outputCol = GetTableColumnNumber(g.Key, report);
			Drawing.Color color = default;
			t.Cell().Row((uint) rowRange.Begin).Column(outputCol).RowSpan((uint) (rowRange.Length + 1))
				.PaddingTop(1).PaddingHorizontal(5)
				.Column(c => {
					var last = g.Last();
					bool skipBottomPadding = !(g.Skip(1).Any());
					foreach (var el in g) {
						var format = el.Ruling.Side == Party.Plaintiff
							? reportColumn.PlaintiffFormat
							: reportColumn.DefendantFormat;
						color = el.Ruling.Side == Party.Plaintiff
							? reportColumn.PlaintiffColor
							: reportColumn.DefendantColor;
						var str = format.Replace($"<{ObjectionReportFieldType.Ruling_Group}>", el.Ruling.Range.ToString());
						var parts = str.Split(new[] { $"<{ObjectionReportFieldType.Ruling_Text}>" }, StringSplitOptions.RemoveEmptyEntries);
						IContainer elem = c.Item().ShowEntire().ShowOnce();
						if (el != last && !skipBottomPadding)
							elem = elem.PaddingBottom(10);
						elem.Text(
							text => {
								// Bolded part, i.e. "O:"
								var part1 = parts.FirstOrDefault();
								if (part1 != null)
									_ = text.Span(part1).Bold().FontColor(color.Hex);
								_ = text.Span(el.Ruling.Text).FontColor(color.Hex);
							}
						);
					}
				});
		}
	}

	/// <summary>
	/// The 1-based table column is 1 plus the spans of all earlier report columns, so Designations,
	/// Objections and Responses map to 1, 3 and 4. A column that is not in the report gets one past
	/// the last table column.
	/// </summary>
	private static uint GetTableColumnNumber(ObjectionReportColumn column, ObjectionReport report) {
		uint pos = 1;
		foreach (var col in report.Columns) {
			if (col == column)
				return pos;
			pos += (uint) GetColumnSpan(col);
		}
		return pos;
	}

	private static int GetColumnSpan(ObjectionReportColumn column) {
		return column is DesignationsColumn || column is CountersColumn
			? 2
			: 1;
	}

	/// <summary>
	/// Chooses the start row for the element at currentElementIndex. The first element always
	/// starts at startRow. In LineByLine arrangement, each element goes directly below the previous
	/// element in any column. In Together arrangement, or for transcript text, an element goes
	/// below the latest earlier element in its own column.
	/// </summary>
	private static uint GetCurrentRow(uint startRow, int currentElementIndex, IReadOnlyList<ObjectionReportDeposition> elements, ObjectionReport report) {
		var el = elements[currentElementIndex];
		var column = el.Column;
		switch (report.DesignationArrangement) {
			case DesignationArrangement.Together when currentElementIndex == 0:
			case DesignationArrangement.DesignationsSideBySide when currentElementIndex == 0:
			case DesignationArrangement.LineByLine when currentElementIndex == 0:
				return startRow;

			case DesignationArrangement.LineByLine:
				return (uint) (elements[currentElementIndex - 1].VerticalRange.End + 1);

			case DesignationArrangement.Together:
			case DesignationArrangement.DesignationsSideBySide:
				break;

			default:
				// Any arrangement value not handled above throws, before any row is chosen.
				throw new ArgumentException($"Unknown designation arrangement: '{report.DesignationArrangement}'");
		}

		if (report.DesignationArrangement == DesignationArrangement.Together || el is ObjectionReportTranscriptText) {
			for (int x = currentElementIndex - 1; x >= 0; x--) {
				var previous = elements[x];
				if (previous.Column != column) {
					continue;
				}
				return (uint) (previous.VerticalRange.End + 1);
			}
			// Text could conceivably be the first to appear
			return startRow;
		}

		// Find last designation
		int lastEnd = -1;
		for (int x = currentElementIndex - 1; x >= 0; x--) {
			var previous = elements[x];
			if (previous.Column != column)
				continue;
			if (previous is ObjectionReportDesignation) {
				return (uint) Math.Max(lastEnd, previous.VerticalRange.End + 1);
			}
			if (lastEnd == -1)
				lastEnd = previous.VerticalRange.End + 1;
		}
		// Desigs might be the first to appear
		return (uint) Math.Max(lastEnd, startRow);
	}
}
