/*
 * Builds a one-scene designation report in memory, and the QuestPDF reporting engine writes it as
 * a PDF into the output folder. Then it builds a small drawing tree: a white page with a
 * highlight, a circle, an arrow and a text label. SkiaSharp renders that tree into PNG bytes,
 * which are saved beside the PDF. Main checks the arguments and creates the folder first. The
 * engine and the report share a single OblaRoContext, and the report's Paths come from it. The
 * exit code is 0 on success and 2 when the argument count is wrong.
 */
using OblaRo.Collections;
using OblaRo.Drawing;
using OblaRo.Extensions;
using OblaRo.Models;
using OblaRo.Reporting;
using OblaRo.Services;
using OblaRo.Spatial;
using OblaRo.Threading;
using OblaRo.Transcripts;
using SkiaSharp;

namespace OblaRo.Example
{
    /// <summary>Writes a designation report PDF and a PNG of an annotated canvas into the folder given on the command line.</summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Exactly one argument, the output folder, is accepted; any other count prints the
            // usage to standard error and exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: OblaRo.Example <output folder>");
                return 2;
            }
            // CreateDirectory does nothing when the folder already exists, so running again into
            // the same folder works.
            Directory.CreateDirectory(args[0]);

            var context = new OblaRoContext();
            // The Lazy only hands back the context created above, so the engine and CreateReport
            // see the same instance.
            var engine = new QuestPdfReportingEngine(new TranscriptToolkit(), new Lazy<IOblaRoContext>(() => context));
            // The path returned by the engine is what gets printed, not necessarily the path
            // passed in.
            var reportPath = await engine.Generate(new Report[] { CreateReport(context) }.ToReadOnly(),
                Path.Combine(args[0], "designations.pdf"), new ExecutionStatus());
            Console.WriteLine(reportPath);

            var canvasPath = Path.Combine(args[0], "canvas.png");
            // WriteAllBytes replaces any canvas.png already in the folder.
            File.WriteAllBytes(canvasPath, DrawCanvas());
            Console.WriteLine(canvasPath);
            return 0;
        }

        private static DesignationReport CreateReport(IOblaRoContext context)
        {
            var plaintiff = new Highlighter { Id = 1, Name = "Plaintiff", Color = new Color(255, 200, 40, 40) };
            var lines = new[] { ("Q", "Where were you on the night of March 3rd?"), ("A", "At home, with my sister."), ("Q", "Did anyone else see you there?") }
                .Select((l, i) => new DesignationReportSceneLine { Line = new TranscriptLine { Page = 12, Line = i + 4, Prefix = l.Item1, Text = l.Item2 } })
                .ToList();
            // The highlighter summary and the scene carry the same highlighter id, name, colour
            // and 14-second duration, so the colour key and the scene agree.
            return new DesignationReport
            {
                ReportName = "Designation Report",
                PageHeader = "Smith v. Jones",
                Paths = context.Paths,
                PrintColorKey = true,
                CoverPage = new ReportCoverPage { Title = "Smith v. Jones", Subtitle = "Trial designations", Id = "SJ-1", Date = "December 10, 2026" },
                Depositions = { new DesignationReportDeposition { Name = "Jane Smith", Date = new DateTime(2026, 3, 20) } },
                Highlighters = { new ReportHighlighterSummary { Id = plaintiff.Id, Name = plaintiff.Name, Color = plaintiff.Color, Duration = TimeSpan.FromSeconds(14) } },
                Scenes =
                {
                    new DesignationReportScene
                    {
                        SceneId = 1,
                        DepositionId = "SMITH",
                        Highlighter = plaintiff,
                        PageLineRange = new PageLineRange { Begin = new PageLine(12, 4), End = new PageLine(12, 6) },
                        Duration = TimeSpan.FromSeconds(14),
                        Lines = lines
                    }
                }
            };
        }

        private static byte[] DrawCanvas()
        {
            // Local helper for opaque solid brushes; alpha is always 255.
            SolidColorBrush Brush(byte r, byte g, byte b) => new() { Color = new Color(255, r, g, b) };
            // The root is a 400 by 240 white rectangle, the same size as the bitmap created below,
            // so it covers the whole image.
            var page = new CanvasDrawing { Shape = new Rectangle(new Extent(0, 0, 400, 240)), Style = new FilledStyle { Fill = Brush(255, 255, 255) } };
            // Yellow at 60% opacity, multiplied onto the white page beneath it.
            var highlight = new CanvasDrawing
            {
                Shape = new Rectangle(new Extent(30, 40, 200, 30)),
                Style = new FilledStyle { Fill = Brush(255, 235, 59), BlendMode = BlendMode.Multiply, Opacity = 0.6f }
            };
            // Only a stroke is set, so the ellipse is drawn as a red outline.
            var circle = new CanvasDrawing
            {
                Shape = new Ellipse(new Extent(250, 30, 120, 80)),
                Style = new FilledStyle { Stroke = new Stroke { Thickness = 4, Brush = Brush(220, 30, 30) } }
            };
            // The arrow runs from its tail at (60, 200) up to its head at (240, 110); fill and
            // stroke use the same blue.
            var arrow = new CanvasDrawing
            {
                Shape = new Arrow { Tail = new Point(60, 200), Head = new Point(240, 110) },
                Style = new FilledStyle { Fill = Brush(30, 90, 220), Stroke = new Stroke { Thickness = 6, Brush = Brush(30, 90, 220) } }
            };
            // The TextDrawing constructor already installs a TextStyle, so Format and Fill can be
            // set on it directly; the layout offset equals the shape's top-left corner.
            var label = new TextDrawing { Text = "Exhibit 12", Shape = new Rectangle(new Extent(250, 150, 140, 40)) };
            label.Style.Format.FontSize = 28;
            label.Style.Fill = Brush(0, 0, 0);
            label.Layout = new PositionedLayout { X = 250, Y = 150 };
            // Add makes page the parent of each drawing and invalidates its render; the order of
            // the array is the child order.
            foreach (var drawing in new[] { highlight, circle, arrow, label })
            {
                page.Children.Add(drawing);
            }

            using var bitmap = new SKBitmap(400, 240);
            // The canvas is disposed at the end of this block, before the bitmap is encoded.
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Draw(page, new SkiaDrawingParameters { ForceAll = true, ApplyTextLayoutOffset = true });
            }
            // The encoded data is disposed once ToArray has copied it into the returned byte
            // array.
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}
