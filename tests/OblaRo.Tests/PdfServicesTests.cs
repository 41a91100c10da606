using OblaRo.Commands;
using OblaRo.Services;
using OblaRo.Threading;
using QuestPDF.Fluent;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace OblaRo.Tests
{
    public class PdfServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary folder,
        /// and Dispose deletes it with all generated files.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("oblaro-pdf").FullName;
        private readonly Lazy<IOblaRoContext> _context = new(() => new OblaRoContext());

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WritePng(string name, int width, int height)
        {
            var path = Path.Combine(_folder, name);
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Teal);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        private string WriteTextPdf(string name, params string[] pageTexts)
        {
            var path = Path.Combine(_folder, name);
            Document.Create(container =>
            {
                foreach (var text in pageTexts)
                {
                    container.Page(page => page.Content().Text(text));
                }
            }).GeneratePdf(path);
            return path;
        }

        [Fact]
        public void ImagesBecomeOnePageEachAtTheirAspect()
        {
            var status = new ExecutionStatus();
            var images = new[] { WritePng("wide.png", 200, 100), WritePng("tall.png", 100, 300) };
            // A read-only input must still convert, so the builder has to open images for reading
            // only.
            File.SetAttributes(images[1], FileAttributes.ReadOnly);

            // The output name ends in .txt, but the PDF is read back from images.pdf, so the
            // extension is expected to be replaced.
            new QuestPdfBuilder(_context).Generate(images, Path.Combine(_folder, "images.txt"), status);

            using var pdf = PdfDocument.Open(Path.Combine(_folder, "images.pdf"));
            var pages = pdf.GetPages().ToList();
            Assert.Equal(2, pages.Count);
            // Page height stays at 792 points and width follows the image aspect: 200×100 gives
            // 792×2 = 1584, and 100×300 gives 792/3 = 264. The image then fills its whole page.
            Assert.Equal((1584, 792), ((int)Math.Round(pages[0].Width), (int)Math.Round(pages[0].Height)));
            Assert.Equal((264, 792), ((int)Math.Round(pages[1].Width), (int)Math.Round(pages[1].Height)));
            var image = Assert.Single(pages[1].GetImages());
            Assert.Equal(264, image.BoundingBox.Width, 1);
            Assert.Equal(792, image.BoundingBox.Height, 1);
            Assert.Contains("images.pdf", status.Message);
            Assert.Equal(0.5f, status.PercentComplete, 3);

            // Once the first file holds text instead of an image, generation must fail with
            // FileFormatException rather than skip it.
            File.WriteAllText(images[0], "not an image");
            Assert.Throws<FileFormatException>(() => new QuestPdfBuilder(_context).Generate(images, Path.Combine(_folder, "damaged.pdf"), new ExecutionStatus()));
        }

        [Fact]
        public void PagesOfOtherPdfsAreCopiedInTheListedOrder()
        {
            var first = WriteTextPdf("first.pdf", "Alpha", "Bravo");
            var second = WriteTextPdf("second.pdf", "Charlie");
            var output = Path.Combine(_folder, "merged.pdf");

            // Page numbers are 1-based, so (first, 2) is Bravo. A source may appear more than
            // once, and in any order.
            new QuestPdfBuilder(_context).Generate(
                new IPdfPage[] { new PdfPage(first, 2), new PdfPage(second, 1), new PdfPage(first, 1) }, output, new ExecutionStatus());

            using var pdf = PdfDocument.Open(output);
            Assert.Equal(new[] { "Bravo", "Charlie", "Alpha" }, pdf.GetPages().Select(p => p.Text));
        }

        [Fact]
        public void HotkeyCardListsTheHotkeyedCommandsByCategory()
        {
            var commands = new Commands.Commands();
            commands.Register(new Command("Locked Command", CommandCategory.General, "F1") { IsHotkeyReadOnly = true });
            commands.Register(new Command("Unbound Command", CommandCategory.General, ""));
            commands.Register(new Command("Mark Exhibit", CommandCategory.Designation, "Ctrl+E"));
            commands.Register(new Command("Mark Exhibit (Alternate)", CommandCategory.Designation, "F9"));

            // No extension is given here, and the card is read back from card.pdf.
            new QuestPdfHotkeyCardGenerator(commands, _context).Generate(Path.Combine(_folder, "card"), new ExecutionStatus());

            using var pdf = PdfDocument.Open(Path.Combine(_folder, "card.pdf"));
            var page = Assert.Single(pdf.GetPages());
            // Landscape Letter, 11 by 8.5 inches.
            Assert.Equal((792, 612), ((int)Math.Round(page.Width), (int)Math.Round(page.Height)));
            var text = string.Join(" ", page.GetWords().Select(w => w.Text));
            // Open Case, Next Item and Undo Presentation are not registered above but must still
            // appear. An alternate binding is joined to the main name as "Ctrl+E or F9".
            foreach (var expected in new[] { "GENERAL COMMANDS", "ANNOTATION COMMANDS", "PRESENTATION COMMANDS", "DESIGNATION COMMANDS",
                "MEDIA COMMANDS", "PLAYBACK COMMANDS", "Open Case Ctrl+O", "Right or", "Page Down", "Mark Exhibit Ctrl+E or F9", "Undo Presentation", "Ctrl+Z", "Esc (2×)" })
            {
                Assert.Contains(expected, text);
            }
            // Next Item must be listed only once.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "Next Item"));
            // Alternate entries, read-only hotkeys and commands with an empty hotkey stay off the
            // card.
            Assert.DoesNotContain("Alternate", text);
            Assert.DoesNotContain("Locked", text);
            Assert.DoesNotContain("Unbound", text);
            // Keeps rules thinner than one point that lie in the left half; 396 is half of the
            // 792-point width.
            var leftBoxRules = page.Paths.Select(p => p.GetBoundingRectangle()).Where(r => r is { Height: < 1, Left: < 396 });
            Assert.Equal(2, leftBoxRules.Select(r => Math.Round(r!.Value.Width)).Distinct().Count()); // the command and hotkey widths, alike in both columns
        }
    }
}
