using OblaRo.Collections;
using OblaRo.Drawing;
using OblaRo.Models;
using OblaRo.Reporting;
using OblaRo.Services;
using OblaRo.Threading;
using OblaRo.Transcripts;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using Xunit;
using Color = OblaRo.Drawing.Color;

namespace OblaRo.Tests
{
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// The first argument is alpha, so Red and Blue are opaque, and ColorOf likewise builds
        /// colours with alpha 255.
        /// </summary>
        private static readonly Color Red = new(255, 200, 0, 0);
        private static readonly Color Blue = new(255, 0, 0, 200);
        private static readonly Highlighter RedMarker = new() { Id = 1, Name = "Plaintiff", Color = Red };
        private static readonly Highlighter BlueMarker = new() { Id = 2, Name = "Defense", Color = Blue };
        private static readonly DateTime DepositionDate = new(2024, 3, 14, 9, 30, 0);

        private readonly string _folder = Directory.CreateTempSubdirectory("oblaro-reports").FullName;
        private readonly OblaRoContext _context = new();

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void DesignationReportNewStyleHasCoverTableSummaryAndFooter()
        {
            using var pdf = PdfDocument.Open(Generate(Designation(ReportStyle.New)));

            Assert.Equal(2, pdf.NumberOfPages);
            var cover = pdf.GetPage(1);
            AssertLetter(cover);
            // Highlighter durations of 65 s and 40 s show as 1:05 and 0:40, and their total of 105
            // s shows as 1:45.
            AssertHas(cover, "Smith v. Jones", "Designation Report", "Plaintiff's designations", "John Doe", "03/14/2024 9:30 AM",
                "Plaintiff", "1:05", "Defense", "0:40", "TOTAL RUN TIME", "1:45", "Documents linked to video:", "EX-101", "ID: CASE-7", "April 2, 2024");

            var table = pdf.GetPage(2);
            // The range 12:3 - 12:5 comes from Scene's firstLine 3 plus 2. "(edited)" needs both
            // IsEdited and ShowEditedLineLabels, and "Clear" comes from the IsClear link on the
            // second line.
            AssertHas(table, "Smith v. Jones - Designations", "D E S I G N A T I O N", "12:3 - 12:5", "DOE-0314", "42",
                "12:3", "Q.", "Where were you that night?", "(edited)", "EX-101", "Clear", "TOTAL RUN TIME", "2 / 2");
            Assert.Equal(Red, ColorOf(table, "Where"));
            Assert.Equal(Blue, ColorOf(table, "Not"));
            // PDF y grows upward, so a bottom under 60 points means at least one "Defense" sits at
            // the foot of the page.
            Assert.True(table.GetWords().Where(w => w.Text == "Defense").Min(w => w.BoundingBox.Bottom) < 60, "the colour key sits in the footer");

            var pageLinesOnly = Designation(ReportStyle.New);
            // With page lines only, the range and deposition id stay, but the transcript text is
            // dropped.
            pageLinesOnly.ShowOnlyPageLines = true;
            using var linesLeftOut = PdfDocument.Open(Generate(pageLinesOnly));
            AssertHas(linesLeftOut.GetPage(2), "12:3 - 12:5", "DOE-0314");
            Assert.False(Has(linesLeftOut.GetPage(2), "Where were you"));
        }

        [Fact]
        public void DesignationReportLegacyStyleHasFramedPagesAndLegacyHeaders()
        {
            using var pdf = PdfDocument.Open(Generate(Designation(ReportStyle.Legacy)));

            Assert.Equal(2, pdf.NumberOfPages);
            AssertHas(pdf.GetPage(1), "John Doe 03/14/2024 9:30 AM", "Plaintiff: 1:05", "Total Time: 1:45", "ID: CASE-7");
            var table = pdf.GetPage(2);
            AssertHas(table, "Page/Line", "Source", "ID", "12:3 - 12:5", "DOE-0314 (1:05)", "Where were you that night?",
                "Total Time: 1:45", "Documents linked to video:", "EX-101", "Page 2/2");
            Assert.Equal(Red, ColorOf(table, "Where"));
            // Legacy pages are expected to carry a filled shape in grey 105,105,105.
            Assert.Contains(table.Paths, p => p.IsFilled && Rgb(p.FillColor) == (105, 105, 105));
        }

        [Fact]
        public async Task ObjectionReportLaysOutEachArrangementAndRejectsAnUnknownOne()
        {
            // All three arrangements must give the same cover, text and colours. Only the row
            // placement checked below differs.
            foreach (var arrangement in new[] { DesignationArrangement.Together, DesignationArrangement.DesignationsSideBySide, DesignationArrangement.LineByLine })
            {
                using var pdf = PdfDocument.Open(Generate(Objections(arrangement)));

                Assert.Equal(2, pdf.NumberOfPages);
                var cover = pdf.GetPage(1);
                Assert.Equal((792, 612), ((int)cover.Width, (int)cover.Height));
                AssertHas(cover, "Smith v. Jones", "Objection Report", "ID: CASE-7", "Colors:", "Plaintiff");

                var table = pdf.GetPage(2);
                AssertHas(table, "D E S I G N A T I O N S", "O B J E C T I O N S", "10:1 - 10:2", "Opening remarks follow.",
                    "D 11:1 - 11:2:", "Hearsay", "P 11:1 - 11:2:", "Offered for state of", "Sustained", "2 / 2");
                Assert.Equal(Red, ColorOf(table, "Designated"));
                Assert.Equal(Blue, ColorOf(table, "Hearsay"));
                Assert.Equal(Red, ColorOf(table, "Offered"));

                var headerRow = Find(table, "10:1 - 10:2").Bottom;
                var textRow = Find(table, "Opening remarks follow.").Bottom;
                var designationRow = Find(table, "Designated").Bottom;
                var depositionIds = table.GetWords().Count(w => w.Text == "DOE-0314");
                // Smaller Bottom means lower on the page. Together puts designations on the
                // transcript text row, and side by side puts them on the header row with the
                // deposition id shown once.
                switch (arrangement)
                {
                    case DesignationArrangement.Together:
                        Assert.Equal(textRow, designationRow, tolerance: 2);
                        Assert.Equal(2, depositionIds);
                        break;
                    case DesignationArrangement.DesignationsSideBySide:
                        Assert.Equal(headerRow, designationRow, tolerance: 2);
                        Assert.Equal(1, depositionIds);
                        break;
                    default:
                        // Line by line: the designation must start at least 20 points under
                        // "Second line of remarks."
                        Assert.True(designationRow < Find(table, "Second").Bottom - 20, "each element starts below the one before");
                        Assert.Equal(2, depositionIds);
                        break;
                }
            }

            // 99 is not a defined arrangement. Generate must then fault with ArgumentException.
            var unknown = Objections((DesignationArrangement)99);
            await Assert.ThrowsAsync<ArgumentException>(() => Engine().Generate(new Report[] { unknown }.ToReadOnly(), OutputPath, new ExecutionStatus()));

            var twoObjectionColumns = Objections(DesignationArrangement.Together);
            twoObjectionColumns.Columns.Add(new ObjectionsColumn { Header = "Motions", ObjectingToColumnIndex = 1 });
            using (var pdf = PdfDocument.Open(Generate(twoObjectionColumns)))
            {
                var motions = Find(pdf.GetPage(2), "M O T I O N S");
                // The extra objections column gets a grey 204 header box that spans its spaced-out
                // title but stays narrower than 100 points.
                Assert.Contains(pdf.GetPage(2).Paths, p => p.FillColor is { } fill && Rgb(fill) == (204, 204, 204) && p.GetBoundingRectangle() is { } r && r.Left <= motions.Left && r.Right >= motions.Right && r.Width < 100);
            }
        }

        [Theory]
        [InlineData(ReportStyle.New)]
        [InlineData(ReportStyle.Legacy)]
        public void StandardTranscriptPrintsOnePdfPagePerTranscriptPage(ReportStyle style)
        {
            var report = Transcript(style, TranscriptReportType.Standard, 3);
            using var pdf = PdfDocument.Open(Generate(report));

            // A cover plus three transcript pages, so transcript page n lands on PDF page n+1.
            Assert.Equal(4, pdf.NumberOfPages);
            AssertHas(pdf.GetPage(1), "Smith v. Jones", "John Doe", "03/14/2024", style == ReportStyle.New ? "TOTAL RUN TIME" : "Total Time: 1:45");
            for (var page = 1; page <= 3; page++)
            {
                var pdfPage = pdf.GetPage(page + 1);
                AssertLetter(pdfPage);
                AssertHas(pdfPage, "03/14/2024", "John Doe", $"Page {page}", $"Line {page}-1 of the deposition", $"Line {page}-25 of the deposition",
                    style == ReportStyle.New ? $"{page + 1} / 4" : $"Page {page + 1}/4");
            }
            var second = pdf.GetPage(3);
            // The line number comes first, then the prefix. Line gives Q to odd lines and A to
            // even ones.
            AssertHas(second, "1 Q. Line 2-1", "2 A. Line 2-2");
            Assert.False(Has(second, "Line 1-1 of"));
            Assert.False(Has(second, "Line 3-1 of"));
            var marked = Find(second, "Line 2-3");
            Assert.Contains(second.Paths, p => p.IsFilled && Rgb(p.FillColor) == (200, 0, 0) && p.GetBoundingRectangle()?.Right < marked.Left);
            Assert.Contains(second.Paths, p => p.IsFilled && Rgb(p.FillColor) == (255, 128, 128) && Overlaps(p.GetBoundingRectangle(), marked));
        }

        [Theory]
        [InlineData(ReportStyle.New)]
        [InlineData(ReportStyle.Legacy)]
        public void CondensedTranscriptPutsFourPagesOnASheetInItsOrder(ReportStyle style)
        {
            using (var pdf = PdfDocument.Open(Generate(Transcript(style, TranscriptReportType.Condensed, 6))))
            {
                // Six transcript pages: the cover, a sheet with pages 1 to 4, and a sheet with
                // pages 5 and 6.
                Assert.Equal(3, pdf.NumberOfPages);
                var sheet = pdf.GetPage(2);
                // Page 4's last line on this sheet shows each quarter holds a whole 25-line page.
                AssertHas(sheet, "Line 4-25 of", style == ReportStyle.New ? "2 / 3" : "Page 2/3");
                // Column-first order puts page 2 under page 1 and page 3 beside it.
                AssertQuarters(sheet, 1, below: 2, beside: 3);
                AssertHas(pdf.GetPage(3), "Page 5", "Page 6");
                Assert.False(Has(pdf.GetPage(3), "Page 7"));
            }

            var rowFirst = Transcript(style, TranscriptReportType.CondensedRowFirst, 6);
            // With IsFirstPageFull and no cover, page 1 fills the first sheet alone. The next
            // sheet holds pages 2 to 5 in row order, with 3 beside 2 and 4 below it.
            rowFirst.IsFirstPageFull = true;
            rowFirst.CoverPage = null;
            using (var pdf = PdfDocument.Open(Generate(rowFirst)))
            {
                Assert.Equal(3, pdf.NumberOfPages);
                AssertHas(pdf.GetPage(1), "Page 1", "Line 1-25 of");
                Assert.False(Has(pdf.GetPage(1), "Page 2"));
                AssertQuarters(pdf.GetPage(2), 2, below: 4, beside: 3);
            }

            var report = Transcript(style, TranscriptReportType.Condensed, 6);
            var path = Path.Combine(_folder, "sheets.pdf");
            // Rendering the page set directly through QuestPDF, without the engine, gives only the
            // two sheets and no cover.
            Document.Create(d => d.Page(p =>
            {
                p.Size(PageSizes.Letter);
                p.Content().Dynamic(new TranscriptReportCondensedPageSet(0, report.Depositions[0], report));
            })).GeneratePdf(path);
            using (var pdf = PdfDocument.Open(path))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                AssertQuarters(pdf.GetPage(1), 1, below: 2, beside: 3);
                AssertHas(pdf.GetPage(2), "Page 5", "Page 6", "Line 6-25 of");
            }
        }

        [Fact]
        public void SeveralReportsFollowEachOtherInANewFile()
        {
            // An existing file at the requested path must be left as it is. Generate returns the
            // path it actually wrote.
            File.WriteAllText(OutputPath, "taken");

            var path = Generate(Designation(ReportStyle.New), Transcript(ReportStyle.New, TranscriptReportType.Standard, 2));

            Assert.NotEqual(OutputPath, path);
            Assert.Equal("taken", File.ReadAllText(OutputPath));
            using var pdf = PdfDocument.Open(path);
            // Two designation pages plus a cover and two transcript pages make 5. Footer numbers
            // count across the whole file.
            Assert.Equal(5, pdf.NumberOfPages);
            AssertHas(pdf.GetPage(2), "Where were you that night?", "2 / 5");
            AssertHas(pdf.GetPage(5), "Page 2", "5 / 5");
        }

        [Fact]
        public void HighlighterColoursAreDarkenedToTheReportsTextLightness()
        {
            var report = Designation(ReportStyle.New);
            report.MaxPerceivedTextLightness = 0.4f;
            // The scene's own highlighter object is still Red. The yellow-derived text then shows
            // that the colour is taken from the report's highlighter with the same Id.
            report.Highlighters[0].Color = new Color(255, 255, 255, 0);

            using var pdf = PdfDocument.Open(Generate(report));

            var (r, g, b) = Rgb(ColorOf(pdf.GetPage(2), "Where"));
            // Hue is kept (r equals g, b stays 0) and only brightness drops. Full yellow scores
            // sqrt(0.886) ≈ 0.94, so each channel must fall to about 108 or below to reach 0.4.
            // The 0.401 bound allows for byte rounding.
            Assert.True(r > 0 && r == g && b == 0 && Math.Sqrt(0.299 * r * r + 0.587 * g * g) / 255 <= 0.401, $"{r},{g},{b}");
        }

        private string OutputPath => Path.Combine(_folder, "report.pdf");

        private QuestPdfReportingEngine Engine() => new(new TranscriptToolkit(), new Lazy<IOblaRoContext>(() => _context));

        /// <summary>
        /// Blocks on the task, so a failure reaches the test wrapped in AggregateException.
        /// </summary>
        private string Generate(params Report[] reports) => Engine().Generate(reports.ToReadOnly(), OutputPath, new ExecutionStatus()).Result;

        private T Fill<T>(T report, ReportStyle style) where T : Report
        {
            // "DesignationReport" becomes "Designation Report".
            report.ReportName = typeof(T).Name.Replace("Report", " Report");
            report.PageHeader = "Smith v. Jones - Designations";
            report.CoverPage = new ReportCoverPage { Title = "Smith v. Jones", Subtitle = "Plaintiff's designations", Id = "CASE-7", Date = "April 2, 2024" };
            report.Style = style;
            report.Paths = _context.Paths;
            report.PrintColorKey = true;
            report.Highlighters = new()
            {
                new() { Id = 1, Index = 0, Name = "Plaintiff", Color = Red, Duration = TimeSpan.FromSeconds(65) },
                new() { Id = 2, Index = 1, Name = "Defense", Color = Blue, Duration = TimeSpan.FromSeconds(40) },
            };
            return report;
        }

        private DesignationReport Designation(ReportStyle style)
        {
            var report = Fill(new DesignationReport { ShowEditedLineLabels = true }, style);
            report.Depositions.Add(new DesignationReportDeposition { Name = "John Doe", Date = DepositionDate });
            report.LinkedMedia.Add(new DesignationReportLinkedMedia { Barcode = "EX-101" });
            report.Scenes.Add(Scene(42, new() { Id = 1, Color = Red }, 3, "Where were you that night?", "At home."));
            report.Scenes[0].Lines[0].LinkedMedia.Add(new DesignationReportLineLink { MediaId = "EX-101" });
            report.Scenes[0].Lines[1].LinkedMedia.Add(new DesignationReportLineLink { IsClear = true, StartTime = TimeSpan.FromSeconds(9) });
            report.Scenes[0].Lines[0].Line.IsEdited = true;
            report.Scenes.Add(Scene(43, new() { Id = 2, Color = Blue }, 8, "Not that I recall."));
            return report;
        }

        /// <summary>
        /// Every scene uses deposition DOE-0314 on page 12 and lasts 65 s. Its range always spans
        /// three lines from firstLine, whatever number of texts is given.
        /// </summary>
        private static DesignationReportScene Scene(int id, Highlighter highlighter, int firstLine, params string[] texts) => new()
        {
            SceneId = id,
            DepositionId = "DOE-0314",
            Highlighter = highlighter,
            Duration = TimeSpan.FromSeconds(65),
            PageLineRange = new PageLineRange { Begin = new PageLine(12, firstLine), End = new PageLine(12, firstLine + 2) },
            Lines = texts.Select((text, i) => new DesignationReportSceneLine { Line = Line(12, firstLine + i, text) }).ToList(),
        };

        private static TranscriptLine Line(int page, int line, string text) => new() { Page = page, Line = line, Prefix = line % 2 == 1 ? "Q" : "A", Text = text };

        private ObjectionReport Objections(DesignationArrangement arrangement)
        {
            var designations = new DesignationsColumn { Header = "Designations" };
            var counters = new CountersColumn { Header = "Counters" };
            var objections = new ObjectionsColumn { Header = "Objections", ObjectingToColumnIndex = 1, PlaintiffFormat = "P <Objection_Group>: <Objection_Text>", DefendantFormat = "D <Objection_Group>: <Objection_Text>", PlaintiffColor = Red, DefendantColor = Blue };
            var responses = new ResponsesColumn { Header = "Responses", RespondingToColumnIndex = 2, PlaintiffFormat = "P <Response_Group>: <Response_Text>", DefendantFormat = "D <Response_Group>: <Response_Text>", PlaintiffColor = Red, DefendantColor = Blue };
            // Column indexes point into the Columns list built below: 1 is counters and 2 is
            // objections.
            var rulings = new RulingsColumn { Header = "Rulings", RulingOnColumnIndex = 2, PlaintiffFormat = "<Ruling_Text>", DefendantFormat = "<Ruling_Text>", PlaintiffColor = Blue };
            var deposition = new Deposition { Id = "DOE-0314" };
            var range = new PageLineRange { Begin = new PageLine(11, 1), End = new PageLine(11, 2) };
            var report = Fill(new ObjectionReport { DesignationArrangement = arrangement, Columns = new() { designations, counters, objections, responses, rulings } }, ReportStyle.New);
            report.Elements = new()
            {
                new ObjectionReportDepositionHeader { Column = designations, Deposition = deposition, Segments = new() { new() { Limit = new() { FirstPageLine = new(10, 1), LastPageLine = new(10, 2) } } } },
                new ObjectionReportTranscriptText { Column = designations, Lines = new() { Line(10, 1, "Opening remarks follow."), Line(10, 2, "Second line of remarks.") } },
                new ObjectionReportDesignations
                {
                    Column = counters, Deposition = deposition, PageLineRange = range,
                    Designations = new() { new() { Column = counters, Highlighter = RedMarker, Lines = new() { Line(11, 1, "Designated question here."), Line(11, 2, "Designated answer.") } } },
                    Objections = new()
                    {
                        new()
                        {
                            Column = objections, Objection = new() { Side = Party.Defendant, Range = range, Text = "Hearsay" },
                            Responses = new() { new() { Column = responses, Response = new() { Side = Party.Plaintiff, Range = range, Text = "Offered for state of mind" } } },
                            Rulings = new() { new() { Column = rulings, Ruling = new() { Side = Party.Plaintiff, Range = range, Text = "Sustained" } } },
                        },
                    },
                },
            };
            return report;
        }

        private TranscriptReport Transcript(ReportStyle style, TranscriptReportType type, int pageCount)
        {
            var report = Fill(new TranscriptReport { ReportType = type, HighlightDesignationText = true, MinHighlightLightness = 0.75f }, style);
            var lines = Enumerable.Range(1, pageCount).SelectMany(page => Enumerable.Range(1, 25).Select(line => new TranscriptReportLine
            {
                Line = Line(page, line, $"Line {page}-{line} of the deposition"),
                Highlighters = line == 3 ? new() { report.Highlighters[0] } : null,
                PrimaryHighlighter = line == 3 ? RedMarker : null,
            }));
            report.Depositions.Add(new TranscriptReportDeposition
            {
                Name = "John Doe",
                Date = DepositionDate,
                HighlighterCount = 2,
                PageLineRange = new PageLineRange { Begin = new PageLine(1, 1), End = new PageLine(pageCount, 25) },
                Lines = lines.ToReadOnly(),
            });
            return report;
        }

        /// <summary>
        /// PDF y grows upward, so "below" needs a Bottom more than 300 points lower, and "beside" a
        /// Left more than 250 points further right.
        /// </summary>
        private static void AssertQuarters(Page sheet, int first, int below, int beside)
        {
            var topLeft = Find(sheet, $"Page {first}");
            Assert.True(Find(sheet, $"Page {below}").Bottom < topLeft.Bottom - 300, $"page {below} is under page {first}");
            Assert.True(Find(sheet, $"Page {beside}").Left > topLeft.Left + 250, $"page {beside} is beside page {first}");
        }

        /// <summary>
        /// Portrait Letter in points. The int casts truncate, so sizes just under a whole point
        /// would fail.
        /// </summary>
        private static void AssertLetter(Page page) => Assert.Equal((612, 792), ((int)page.Width, (int)page.Height));

        private static void AssertHas(Page page, params string[] phrases)
        {
            foreach (var phrase in phrases)
            {
                Assert.True(Has(page, phrase), $"page {page.Number} lacks \"{phrase}\": {string.Join(" ", page.GetWords().Select(w => w.Text))}");
            }
        }

        private static bool Has(Page page, string phrase) => TryFind(page, phrase, out _);

        private static PdfRectangle Find(Page page, string phrase) => TryFind(page, phrase, out var box) ? box : throw new Xunit.Sdk.XunitException($"no \"{phrase}\" on page {page.Number}");

        /// <summary>
        /// The phrase is split on single spaces, and each part must equal a whole extracted word,
        /// in consecutive order. The box returned is that of the first word only.
        /// </summary>
        private static bool TryFind(Page page, string phrase, out PdfRectangle box)
        {
            var words = page.GetWords().ToList();
            var parts = phrase.Split(' ');
            for (var i = 0; i + parts.Length <= words.Count; i++)
            {
                if (parts.Select((part, j) => words[i + j].Text == part).All(x => x))
                {
                    box = words[i].BoundingBox;
                    return true;
                }
            }
            box = default;
            return false;
        }

        private static Color ColorOf(Page page, string word)
        {
            // Takes the first word that starts with the given text and reads the colour of its
            // first letter.
            var (r, g, b) = Rgb(page.GetWords().First(w => w.Text.StartsWith(word)).Letters[0].Color);
            return new Color(255, (byte)r, (byte)g, (byte)b);
        }

        private static (int, int, int) Rgb(UglyToad.PdfPig.Graphics.Colors.IColor? color)
        {
            var (r, g, b) = color!.ToRGBValues();
            // PdfPig gives channels from 0 to 1, scaled here to rounded 0–255 values.
            return ((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        private static (int, int, int) Rgb(Color color) => (color.R, color.G, color.B);

        /// <summary>
        /// True when a spans b's full width and overlaps it vertically. A null a gives false.
        /// </summary>
        private static bool Overlaps(PdfRectangle? a, PdfRectangle b) => a is { } r && r.Left <= b.Left && r.Right >= b.Right && r.Bottom <= b.Top && r.Top >= b.Bottom;
    }
}
