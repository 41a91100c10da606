/*
 * Builds a one-page landscape PDF reference card of the hotkeys users can change, grouped by
 * command category. Generate turns the hotkeyed commands into per-category rows of a name plus its
 * key strings, then lays out six coloured boxes across two page columns. HotkeyBox splits each
 * box's rows into two inner columns and pads the shorter one so both end level. HotkeyRow draws
 * one name-to-keys line, and LastRow fills the leftover column height, adding a logo when asked.
 */
using OblaRo.Collections;
using OblaRo.Commands;
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Threading;
using QuestPDF;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace OblaRo.Services;

[ServiceRegistration(ServiceInstanceScope.Transient, typeof(IHotkeyCardGenerator))]
public class QuestPdfHotkeyCardGenerator : ServiceBase, IHotkeyCardGenerator
{
    private readonly ICommands _commands;
    
    public QuestPdfHotkeyCardGenerator(ICommands commands, Lazy<IOblaRoContext> oblaRoContext) : base(oblaRoContext)
    {
        _commands = commands;
    }
    
    public void Generate(string outputPdfPath, IExecutionStatus status)
    {
        // Forces a .pdf extension whatever the caller passed, so "cards.txt" becomes "cards.pdf"
        // and a bare "cards" gains the extension.
        outputPdfPath = Path.ChangeExtension(outputPdfPath, ".pdf");

        // Keeps commands with a real, editable hotkey, orders them by numeric category then name,
        // and maps each category to rows keyed by the name with " (Alternate)" stripped, so a
        // command and its alternate share one row listing both hotkeys in order.
        var commands = _commands.Hotkeyed
            .Where(c => c.Hotkey?.IsNone == false && !c.IsHotkeyReadOnly)
            .OrderBy(c => (int)c.Category)
            .ThenBy(c => c.DisplayName)
            .GroupBy(c => c.Category)
            .ToDictionary(g => g.Key, g => g.GroupBy(c => c.DisplayNameMultiLine.Replace(" (Alternate)", ""))
                .Select(c => Tuple.Create(c.Key, c.SelectToArray(i => i.Hotkey.DisplayName)))
                .ToReadOnly());

        Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.Letter.Landscape());
                // The top margin is zeroed after the uniform 10-point margin so the header sits at
                // the top edge.
                page.Margin(10);
                page.MarginTop(0);
                page.PageColor("#000000");
                page.DefaultTextStyle(t => t.FontFamily("Source Sans Pro").FontSize(11).FontColor("#ffffff"));

                page.Background().Image(OblaRoContext.Paths.GetAssetPath("hotkey-background.png"));

                page.Header().PaddingVertical(3).PaddingLeft(4).Text("O N C U E   H O T K E Y S").Bold().FontSize(13);
                
                page.Content().Row(r =>
                {
                    r.Spacing(5);
                    // ScaleToFit shrinks the column rather than letting it spill onto a second
                    // page, and ExtendVertical gives it the full page height for the LastRow
                    // fillers to grow into.
                    r.RelativeItem().ExtendVertical().ScaleToFit().Column(c =>
                    {
                        // Each category looked up here must have at least one qualifying command,
                        // or the dictionary indexer throws and no PDF is written.
                        var generalCommands = commands[CommandCategory.General];
                        var annotationCommands = commands[CommandCategory.Annotation];
                        // Copied to a list so the extra rows appended below change only this local
                        // copy.
                        var presentationCommands = commands[CommandCategory.Presentation].ToList();

                        // Undo and redo rows have no entry in the command set, so they are added
                        // by hand with fixed keys.
                        presentationCommands.Add(Tuple.Create("Undo Presentation Action", UndoHotkeys));
                        presentationCommands.Add(Tuple.Create("Redo Presentation Action", RedoHotkeys));

                        // Matches only if the group key equals the stop command's multi-line name,
                        // meaning a name without the stripped alternate suffix.
                        var stopPresentationCommand = presentationCommands.FirstOrDefault(p =>
                            p.Item1 == _commands.Presentation.StopPresenting.DisplayNameMultiLine);

                        if (stopPresentationCommand != null)
                        {
                            var index = presentationCommands.IndexOf(stopPresentationCommand);
                            // Replaced at the same index to keep its sorted position while marking
                            // every key as needing a double press, e.g. "Esc" becomes "Esc (2×)".
                            presentationCommands[index] = Tuple.Create(stopPresentationCommand.Item1,
                                stopPresentationCommand.Item2.SelectToArray(k => k + " (2×)"));
                        }
                        
                        HotkeyBox(c, "GENERAL COMMANDS", "#D07E298A", "#807E298A", generalCommands);
                        c.Item().Height(5);
                        HotkeyBox(c, "ANNOTATION COMMANDS", "#D05664AD", "#B016264E", annotationCommands);
                        c.Item().Height(5);

                        // The last box on the left gets filler rows in both inner columns, so its
                        // background reaches the bottom of the page column.
                        HotkeyBox(c, "PRESENTATION COMMANDS", "#D0124153", "#80124153", presentationCommands.ToReadOnly(),
                            c1 => LastRow(c1),
                            c2 => LastRow(c2));
                    });
                    r.RelativeItem().ExtendVertical().ScaleToFit().Column(c =>
                    {
                        var designationCommands = commands[CommandCategory.Designation];
                        var mediaCommands = commands[CommandCategory.Media];
                        var playbackCommands = commands[CommandCategory.Playback];

                        HotkeyBox(c, "DESIGNATION COMMANDS", "#D05664AD", "#B016264E", designationCommands);
                        c.Item().Height(5);
                        HotkeyBox(c, "MEDIA COMMANDS", "#D0614D9B", "#80614D9B", mediaCommands);
                        c.Item().Height(5);
                        // The two extra lines push the split so the left inner column holds more
                        // rows, leaving room in the right one for the logo; a nonzero value also
                        // turns off the padding balance in HotkeyBox.
                        HotkeyBox(c, "PLAYBACK COMMANDS", "#D0000000", "#80000000", playbackCommands,
                            c1 => LastRow(c1),
                            c2 => LastRow(c2, true),
                            2);
                    });
                });
            });
        }).GeneratePdf(outputPdfPath);
    }

    /// <summary>
    /// Static keys for the hand-added undo and redo rows; each must hold at least one entry because
    /// HotkeyRow reads the first.
    /// </summary>
    private static readonly string[] UndoHotkeys = ["Ctrl+Z"];
    private static readonly string[] RedoHotkeys = ["Ctrl+Y"];

    /// <summary>
    /// Adds an item that stretches over the remaining column height; with logo set, the logo image
    /// is centred in it with side padding.
    /// </summary>
    private void LastRow(ColumnDescriptor cc, bool logo = false)
    {
        var item = cc.Item().ExtendVertical();

        if (logo)
            item.PaddingTop(5)
                .PaddingHorizontal(36)
                .AlignMiddle()
                .Image(OblaRoContext.Paths.GetAssetPath("oblaro-whitetext.png"));
    }

    /// <summary>
    /// Draws a titled box whose rows are split across two inner columns, then runs the optional
    /// actions on each column after its rows.
    /// </summary>
    private static void HotkeyBox(ColumnDescriptor c, string header, string headerBgColor, string bodyBgColor, IReadOnlyArray<Tuple<string, string[]>> commands, Action<ColumnDescriptor> col1Action = null!, Action<ColumnDescriptor> col2Action = null!, float col1ExtraLines = 0)
    {
        // Counts display lines, with a two-line name counting twice: five names, one of them
        // two-line, give six.
        var commandsAndLinesCount = commands.Count + commands.Count(t => t.Item1.Contains('\n'));

        // The target for the first column is half the line count rounded down plus any extra
        // lines; with six lines it is 3.
        var column1Commands = (int) (commandsAndLinesCount / 2f) + col1ExtraLines;
        var count = 0;
        var column1CommandCount = 0;

        // Takes names until the target is met; with names single, two-line, ... the counts go 1
        // then 3, so the first column gets two names. A target of 0 still takes one name, since
        // the check comes after counting.
        foreach (var element in commands)
        {
            count++;
            column1CommandCount++;
            if (element.Item1.Contains('\n')) count++;
            if (count >= column1Commands) break;
        }

        var column1Padding = 0f;
        var column2Padding = 0f;

        // The padding balance runs only when no extra lines were requested.
        if (col1ExtraLines == 0)
        {
            var column1Array = commands.Take(column1CommandCount).ToArray();
            
            var column1MultiLineCount = column1Array.Count(x => x.Item1.Contains('\n'));
            var column1SingleLineCount = column1CommandCount - column1MultiLineCount;
            
            var column2Array = commands.Skip(column1CommandCount).ToArray();
            var column2MultiLineCount = column2Array.Count(y => y.Item1.Contains('\n'));
            var column2SingleLineCount = column2Array.Length - column2MultiLineCount;

            // A single-line row is estimated at 15 points and a two-line row at 27 (9/5 of 15).
            var column1Height = (column1SingleLineCount + column1MultiLineCount * 9f / 5) * 15f;
            var column2Height = (column2SingleLineCount + column2MultiLineCount * 9f / 5) * 15f;

            // The gap is spread over the shorter column's rows: heights 45 and 57 give each of
            // three rows 4 extra points, split 2 above and 2 below in HotkeyRow.
            if (column1Height < column2Height)
                column1Padding = (column2Height - column1Height) / column1CommandCount;
            else if (column1Height > column2Height)
                column2Padding = (column1Height - column2Height) / column2Array.Length;
        }


        // The three boxes on the left use a narrower name column (1.1 to 1 against the keys) than
        // the default 1.8 to 1.
        var ratio = 1.8f;
        if (new[]{"GENERAL COMMANDS", "ANNOTATION COMMANDS", "PRESENTATION COMMANDS"}.Contains(header)) ratio = 1.1f;
        
        
        c.Item().Background(headerBgColor).PaddingLeft(5).Text(header).Bold();
        c.Item().Background(bodyBgColor).Padding(5).PaddingTop(0).Row(r =>
        {
            r.Spacing(5);
            r.RelativeItem().Column(cc =>
            {
                foreach (var command in commands.Take(column1CommandCount))
                    cc.Item().Row(row => HotkeyRow(row, command.Item1, command.Item2, column1Padding, ratio));

                col1Action?.Invoke(cc);
            });
            r.RelativeItem().Column(cc =>
            {
                foreach (var command in commands.Skip(column1CommandCount))
                    cc.Item().Row(row => HotkeyRow(row, command.Item1, command.Item2, column2Padding, ratio));

                col2Action?.Invoke(cc);
            });
        });
    }

    private static void HotkeyRow(RowDescriptor r, string commandName, string[] hotkeys, float verticalPadding = 0, float leftToRightWidthRatio = 1.8f)
    {
        // Line height below 1 tightens two-line names so they fit the row heights estimated in
        // HotkeyBox.
        const float lineHeight = 0.85f;

        var paddingBelow = 2f;
        var paddingAbove = 1f;
        
        // Base padding of 1 above and 2 below, plus half of any balancing padding on each side.
        paddingBelow += verticalPadding / 2;
        paddingAbove += verticalPadding / 2;

        r.RelativeItem(leftToRightWidthRatio).BorderBottom(0.5f).BorderColor("#CFFF").PaddingHorizontal(2)
            .PaddingBottom(paddingBelow)
            .PaddingTop(paddingAbove).AlignMiddle()
            .AlignRight().Text(commandName).LineHeight(lineHeight);

        // A fixed 10-point item whose 1-point vertical rule separates the name from the keys.
        r.ConstantItem(10).PaddingLeft(5).PaddingRight(4).LineVertical(1).LineColor("#CFFF");

        r.RelativeItem().BorderBottom(0.5f).BorderColor("#CFFF").PaddingHorizontal(2).PaddingBottom(paddingBelow)
            .PaddingTop(paddingAbove)
            .AlignMiddle()
            .Inlined(i =>
            {
                // Needs at least one key; grouping always yields a non-empty array, and the rest
                // follow, each after a dimmed " or ".
                i.Item().Text(hotkeys[0]).LineHeight(lineHeight).Bold();
                foreach (var t in hotkeys.Skip(1))
                {
                    i.Item().Text(" or ").LineHeight(lineHeight).FontColor("#80FFFFFF");
                    i.Item().Text(t).LineHeight(lineHeight).Bold();
                }
            });
    }
}
