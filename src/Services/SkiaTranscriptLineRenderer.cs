/*
 * Renders a scene's designated transcript lines as a scrolling-text video. Write runs the job in
 * the background: WriteFrames gathers the designation's lines, padded by LineCount lines on each
 * side and optionally extended with neighbouring designations' lines. RenderLines then draws each
 * line once into its own transparent image and builds an OffsetY key-frame animation timed to the
 * key designation's lines. SaveFrames composes PNG frames by sampling that animation at the frame
 * rate. The PNGs go to a temporary folder that FFmpeg encodes into the output file, and the line
 * images are disposed once every frame is written.
 */
using OblaRo.Collections;
using OblaRo.Data;
using OblaRo.Drawing;
using OblaRo.Drawing.Animation;
using OblaRo.Extensions;
using OblaRo.IO;
using OblaRo.Media;
using OblaRo.Models;
using OblaRo.Settings;
using OblaRo.Spatial;
using OblaRo.Threading;
using OblaRo.Transcripts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OblaRo.Services
{
    /// <summary>
    /// A transient ITranscriptLineRenderer bound to a case through CaseScopedService; the case
    /// context must still be holdable when Write runs.
    /// </summary>
    [ServiceRegistration(ServiceInstanceScope.Transient, typeof(ITranscriptLineRenderer))]
    public class SkiaTranscriptLineRenderer : CaseScopedService, ITranscriptLineRenderer
    {
        /// <summary>
        /// The case context and the lazy OblaRo context go to the base class. The media provider
        /// supplies the video encoder, and the toolkit supplies the highlighters that
        /// CreateRenderRange looks up.
        /// </summary>
        public SkiaTranscriptLineRenderer(ICaseContextSource caseContext, IMediaProvider mediaProvider, ITranscriptToolkit transcriptToolkit, Lazy<IOblaRoContext> oblaRoContext) : base(caseContext, oblaRoContext)
        {
            MediaProvider = mediaProvider;
            TranscriptToolkit = transcriptToolkit;
        }

        /// <summary>
        /// All work runs on the thread pool, with progress split into halves: frame writing first,
        /// then encoding. PercentComplete reaches 1 only after the encoder finishes. The NTSC rate
        /// set here is passed to WriteFrames as its quotient and also to the encoder, so the frame
        /// count and the video rate agree.
        /// </summary>
        public Task Write(ISceneRecord designationScene, TimeRange range, string outputPath, float fullWidth, float maxTextX, float resolutionScale, ScrollingTextSettings settings, IExecutionStatus status)
        {
            return Task.Run(async () =>
            {
                // Throws OperationCanceledException when the case context can no longer be held;
                // otherwise the held context lives until the task ends.
                using var holder = CaseContext.TryHold(out var context) ? context : throw new OperationCanceledException();
                // The frames live in a temporary folder that is disposed when the task ends, after
                // the encoder has read them.
                using var tempFolder = new TempFolder(OblaRoContext.FileManager);
                var frameRate = FrameRates.Ntsc;

                // The repository read context is needed only to load scenes and deposition
                // segments, so it is closed before the slower encoding step.
                using (var repo = await context.Repository.OpenRead().ConfigureAwait(false))
                {
                    await WriteFrames(designationScene, range, tempFolder.Path, fullWidth, maxTextX, resolutionScale, frameRate.Quotient, settings, repo, status.ToRange(0.5f)).ConfigureAwait(false);
                }

                var encoderSettings = new FFmpegEncoderSettings();

                encoderSettings.SetDefaults();

                var encodingParameters = encoderSettings.EncodingParameters;

                encodingParameters.VideoFramesPerSecond = frameRate;

                var encoder = MediaProvider.GetAudiovisualEncoder();
                // This printf-style pattern matches the nine-digit, one-based file names that
                // SaveFrames writes (000000001.png, 000000002.png, ...).
                var framesPath = Path.Combine(tempFolder.Path, "%09d.png");

                await encoder.EncodeFramesToVideo(framesPath, outputPath, encodingParameters, status.ToRange(0.5f)).ConfigureAwait(false);

                status.PercentComplete = 1;
            });
        }

        /// <summary>
        /// Throws when the scene's attachment is not a Designation, when the deposition or its
        /// transcript is missing, when the transcript file is absent, or when the scene has no
        /// parent script. The range is relative to the designation's parent and is moved into
        /// transcript time before lines are looked up.
        /// </summary>
        public async Task WriteFrames(ISceneRecord designationScene, TimeRange range, string folderPath, float fullWidth, float maxTextX, float resolutionScale, float fps, ScrollingTextSettings settings, IRepositoryReadContext repo, IExecutionStatus status)
        {
            var designation = designationScene.Attachment as Designation;

            Guard.IsNotNull(designation);

            Directory.CreateDirectory(folderPath);

            var deposition = designation.Parent?.Parent;
            var transcript = deposition?.Transcript;

            if (deposition is null || transcript is null)
            {
                throw new Exception("Missing transcript.");
            }

            if (!transcript.FileExists)
            {
                throw new Exception("Transcript file not found.");
            }

            var depositionSegments = await deposition!.GetChildren(repo, false).ConfigureAwait(false);
            var lineCount = settings.LineCount;
            // This is the budget of extra lines borrowed from neighbouring designations on each
            // side: LineCount 5 gives ceil(2.5) = 3, LineCount 4 gives 2, and it is 0 when
            // adjacent text is off.
            var additionalLines = settings.ShowAdjacentDesignationText ? (int)Math.Ceiling(settings.LineCount / 2F) : 0;

            var script = designationScene.Parent;

            if (script is null)
            {
                throw new InvalidOperationException("Scene has no parent script.");
            }

            var index = script.Children.IndexOf(designationScene);
            // No lines are borrowed before the script's first scene or after its last scene.
            var additionalBefore = index > 0 ? additionalLines : 0;
            var additionalAfter = index < script.ChildCount - 1 ? additionalLines : 0;
            var emphasized = settings.EmphasizedLineCount > 0;

            var ranges = new List<TranscriptLineRenderRange>();
            var emphasizedRanges = new List<TranscriptLineRenderRange>();
            var currentRange = range;

            // Walks backwards through the preceding scenes until the budget is used up. Scenes
            // without a Designation attachment are passed over without spending any budget.
            for (var i = index - 1; i >= 0 && additionalBefore > 0; i--)
            {
                var before = index == 0 ? null : await script.GetChildAt(i, repo).ConfigureAwait(false);
                var designationBefore = before?.Attachment as Designation;

                if (designationBefore is not null)
                {
                    var beforeLines = designationBefore.GetDesignationLines();
                    // Keeps the last additionalBefore lines; a negative skip count skips nothing.
                    // For example, a 2-line designation with a budget of 3 yields both lines and
                    // leaves 1 for the next earlier scene. Inserting at index 0 keeps the ranges
                    // in script order.
                    beforeLines = beforeLines.Skip(beforeLines.Count - additionalBefore).Take(additionalBefore).ToReadOnly();

                    if (beforeLines.Count > 0)
                    {
                        additionalBefore -= beforeLines.Count;

                        ranges.Insert(0, CreateRenderRange(beforeLines, designationBefore, false, false, settings));

                        if (emphasized)
                        {
                            emphasizedRanges.Insert(0, CreateRenderRange(beforeLines, designationBefore, true, false, settings));
                        }
                    }
                }
            }

            // Offsetting by the parent's start time turns the scene range into transcript time, so
            // FindLineIndex can match it against the deposition segments.
            var designationRange = currentRange.Offset(designation.Parent!.Limit.StartTime);
            var lines = designation.GetDesignationLines().ToReadOnly();
            var startIndex = lines.FindLineIndex(designationRange.Begin, depositionSegments);
            var endIndex = lines.FindLineIndex(designationRange.End, depositionSegments);

            // Pads the spoken span by LineCount lines on each side, clamped to the designation.
            // For example, 20 lines with indices 4..10 and LineCount 5 give 0..15, which is 16
            // lines.
            startIndex = Math.Max(0, startIndex - lineCount);
            endIndex = Math.Min(lines.Count - 1, endIndex + lineCount);

            var designationLineCount = endIndex - startIndex + 1;
            var designationLines = lines.Skip(startIndex).Take(designationLineCount).ToReadOnly();

            // Only this range drives the scrolling key frames; the borrowed ranges are drawn above
            // and below it but never scrolled to.
            ranges.Add(CreateRenderRange(designationLines, designation, false, true, settings));

            if (emphasized)
            {
                emphasizedRanges.Add(CreateRenderRange(designationLines, designation, true, true, settings));
            }

            // Mirrors the backward walk: it takes the first additionalAfter lines of each
            // following designation and appends them.
            for (var i = index + 1; i < script.ChildCount && additionalAfter > 0; i++)
            {
                var after = index == script.ChildCount - 1 ? null : await script.GetChildAt(i, repo).ConfigureAwait(false);
                var designationAfter = after?.Attachment as Designation;

                if (designationAfter is not null)
                {
                    // Take returns fewer lines when the designation is short, and the unused
                    // budget carries over to the next scene.
                    var afterLines = designationAfter.GetDesignationLines().Take(additionalAfter).ToReadOnly();

                    if (afterLines.Count > 0)
                    {
                        additionalAfter -= afterLines.Count;
                        ranges.Add(CreateRenderRange(afterLines, designationAfter, false, false, settings));

                        if (emphasized)
                        {
                            emphasizedRanges.Add(CreateRenderRange(afterLines, designationAfter, true, false, settings));
                        }
                    }
                }
            }

            // Both renders come from range lists holding the same lines in the same order, so
            // index j names the same transcript line in render and in emphasizedRender; SaveFrames
            // relies on this.
            var render = RenderLines(ranges.AsReadOnlyArray(), resolutionScale, settings, status.ToRange(0.5f));
            // The line images belong to these renders and are disposed when this method exits,
            // after SaveFrames has finished with them.
            using var renderHolder = Disposable.Create(() => render.Lines.ForEach(r => r.Image.Dispose()));
            var emphasizedRender = emphasizedRanges.Count == 0 ? null : RenderLines(emphasizedRanges.AsReadOnlyArray(), resolutionScale, settings, status.ToRange(0.5f));
            using var emphasizedRenderHolder = Disposable.Create(() => emphasizedRender?.Lines.ForEach(r => r.Image.Dispose()));

            var width = fullWidth.ToInt32();
            var height = (lineCount * render.RowHeight).ToInt32();

            // An odd height is raised by one pixel so the frame height is always even; for
            // example, 157 becomes 158.
            if (height.IsOdd())
            {
                height++;
            }

            var outputSize = new SizeI(width, height);

            SaveFrames(render, emphasizedRender, range, folderPath, outputSize, maxTextX, fps, settings, status.ToRange(0.5f));

            status.PercentComplete = 1;
        }

        /// <summary>
        /// Frame i sits at range.Begin + i * 1000 / fps ms. A frame is drawn only when the animated
        /// offset differs from the previous sampled value. Its PNG is then written again for each
        /// following frame up to the next change, so still stretches are drawn once but still
        /// produce one file per frame.
        /// </summary>
        private static void SaveFrames(TranscriptLineRender render, TranscriptLineRender? emphasizedRender, TimeRange range, string folderPath, SizeI outputSize, float maxTextX, float fps, ScrollingTextSettings settings, IExecutionStatus status)
        {
            Guard.IsTrue(render.Lines.Count > 0, "hasImages");

            var lines = render.Lines;
            var lineCount = settings.LineCount;
            var rowHeight = render.RowHeight;
            var lineOffsetX = maxTextX;
            // Uses the first image's height to centre every image vertically in its row; for
            // example, a row of 45 and an image of 30 give an offset of 7.5.
            var lineOffsetY = (render.RowHeight - render.Lines[0].Image.Height) / 2F;
            var imageInfo = new SKImageInfo(outputSize.Width, outputSize.Height);
            using var imagePaint = new SKPaint();
            var frameTimeMs = 1000F / fps;
            // The product is truncated, so 10 s at 29.97 fps gives 299 frames.
            var frameCount = (int)(range.Duration.TotalSeconds * fps);
            var framesToRender = new List<int>(frameCount / 2);
            var lastValue = float.MinValue;

            // lastValue starts at float.MinValue so the first frame that has a value is always
            // kept. Frames where the animation gives no value are neither kept nor compared.
            for (var i = 0; i < frameCount; i++)
            {
                var frameTimeSpan = TimeSpan.FromMilliseconds(range.Begin.TotalMilliseconds + (frameTimeMs * i));

                if (render.OffsetYAnimation.TryGetInterpolatedValue(frameTimeSpan, out var yValue))
                {
                    if (yValue.Value != lastValue)
                    {
                        framesToRender.Add(i);
                    }

                    lastValue = yValue.Value;
                }
            }

            // Each iteration creates its own surface, so frames are drawn in parallel and can
            // finish in any order.
            Parallel.For(0, framesToRender.Count, i =>
            {
                var frameIndex = framesToRender[i];
                // The last kept frame fills every remaining file up to frameCount. For example,
                // kept frames [0, 4] out of 10 write frame 0 to files 1–4 and frame 4 to files
                // 5–10.
                var nextFrameIndex = i < framesToRender.Count - 1 ? framesToRender[i + 1] : frameCount;
                using var surface = SKSurface.Create(imageInfo);
                var canvas = surface.Canvas;

                canvas.Clear(SKColors.Black);

                var frameTimeSpan = TimeSpan.FromMilliseconds(range.Begin.TotalMilliseconds + (frameTimeMs * frameIndex));

                if (!render.OffsetYAnimation.TryGetInterpolatedValue(frameTimeSpan, out var yValue))
                {
                    return;
                }

                // With an even LineCount, the top of the current line sits at the vertical centre.
                // With an odd count, the line fills the middle row; for example, a height of 225
                // and a row of 45 give 90.
                var baseOffset = settings.LineCount % 2 == 0 ? imageInfo.Height / 2F : (imageInfo.Height - rowHeight) / 2F;
                // Turns the offset into the range of line indexes that can be visible, with one
                // extra row above. It then widens that range by the adjacent-line budget and
                // clamps it to the rendered lines.
                var startIndex = (int)Math.Floor(yValue.Value / rowHeight) - 1;
                var lastIndex = (int)Math.Floor((yValue.Value + imageInfo.Height) / rowHeight);
                var additionalLines = settings.ShowAdjacentDesignationText ? (int)Math.Ceiling(settings.LineCount / 2F) : 0;

                startIndex = Math.Max(0, startIndex - additionalLines);
                lastIndex = Math.Min(lines.Count - 1, lastIndex + additionalLines);

                // Line j is placed at baseOffset + j * rowHeight - offset, so when the animation's
                // offset equals j * rowHeight, line j sits exactly at baseOffset.
                var y = baseOffset + (startIndex * rowHeight) - yValue.Value + lineOffsetY;

				for (var j = startIndex; j <= lastIndex; j++)
                {
                    var line = render.Lines[j];
                    var image = line.Image;
                    // Each background spans the full frame width but only the image height. All
                    // backgrounds are painted in this first pass, before any text.
                    var rect = new SKRect(0, y, outputSize.Width, y + image.Height);

                    using var backgroundPaint = new SKPaint
                    {
                        Color = (line.Range.Background as ColorBrush)?.PredominantColor?.ToSKColor() ?? SKColors.Black,
                        Style = SKPaintStyle.Fill
                    };

                    canvas.DrawRect(rect, backgroundPaint);

                    y += rowHeight;
                }

                y = baseOffset + (startIndex * rowHeight) - yValue.Value + lineOffsetY;

                for (var j = startIndex; j <= lastIndex; j++)
                {
                    var line = render.Lines[j];
                    var image = line.Image;

					// Every text image starts at maxTextX, whatever its own width.
					canvas.DrawImage(image, lineOffsetX, y, imagePaint);

                    y += rowHeight;
                }

                // This pass paints over the normal text, but only the part of each emphasized line
                // that falls inside a fixed band of EmphasizedLineCount rows.
                if (emphasizedRender is not null && emphasizedRender.Lines.Count > 0)
                {
                    // The band starts ceil((LineCount - EmphasizedLineCount) / 2) rows down; for
                    // example, 5 lines with 1 emphasized and rows of 45 give a band from 90 to
                    // 135.
                    var emphasizedOffset = (float)Math.Ceiling((settings.LineCount - settings.EmphasizedLineCount) / 2F) * rowHeight;
                    var emphasizedEndOffset = emphasizedOffset + (rowHeight * settings.EmphasizedLineCount);

                    y = baseOffset + (startIndex * rowHeight) - yValue.Value;

                    for (var j = startIndex; j <= lastIndex; j++)  // Draw the emphasized background(s) first
                    {
                        var line = emphasizedRender.Lines[j];
                        var image = line.Image;
                        // The background's top is clamped to the band top and its bottom to the
                        // band bottom, and nothing is drawn when the clamped height is zero or
                        // less. This y leaves out lineOffsetY.
                        var emphasizedY = Math.Max(y, emphasizedOffset);
                        var emphasizedEndY = Math.Min(emphasizedY + image.Height, emphasizedEndOffset);

                        if (emphasizedEndY - emphasizedY > 0)
                        {
                            var destRect = new SKRect(0, emphasizedY, outputSize.Width, emphasizedEndY);

                            using var backgroundPaint = new SKPaint
                            {
                                Color = (line.Range.Background as ColorBrush)?.PredominantColor?.ToSKColor() ?? SKColors.Black,
                                Style = SKPaintStyle.Fill
                            };

                            canvas.DrawRect(destRect, backgroundPaint);
                        }

                        y += rowHeight;
                    }

                    y = baseOffset + (startIndex * rowHeight) - yValue.Value + lineOffsetY;

                    for (var j = startIndex; j <= lastIndex; j++)
                    {
                        var line = emphasizedRender.Lines[j];
                        var image = line.Image;
                        var startY = y;
                        var endY = startY + image.Height;

                        if (startY < emphasizedEndOffset && endY > emphasizedOffset) // Crop to only the portion that overlaps the emphasized height
                        {
                            // Trimming the top moves the source start down by the same amount: an
                            // image at 80 with a band top of 90 is drawn from source row 10.
                            // Trimming the bottom shortens the source end to match, so source and
                            // destination always have the same height.
                            var sourceY = 0.0F;
                            var sourceEndY = (float)image.Height;

                            if (startY < emphasizedOffset)
                            {
                                sourceY = emphasizedOffset - startY;
                                startY = emphasizedOffset;
                            }

                            if (endY > emphasizedEndOffset)
                            {
                                sourceEndY -= endY - emphasizedEndOffset;
                                endY = emphasizedEndOffset;
                            }

							var sourceRect = new SKRect(0, sourceY, image.Width, sourceEndY);
                            var destRect = new SKRect(lineOffsetX, startY, lineOffsetX + image.Width, endY);

                            canvas.DrawImage(image, sourceRect, destRect, imagePaint);
                        }

                        y += rowHeight;
                    }
                }

                using var snapshot = surface.Snapshot();

                // Encode with no arguments produces PNG, matching the .png names, and the same
                // encoded bytes are reused for every repeated frame.
                using var encoded = snapshot.Encode();

                // File names are one-based and zero-padded to nine digits to match the %09d
                // pattern handed to the encoder.
                for (var k = frameIndex; k < nextFrameIndex; k++)
                {
                    using var stream = File.OpenWrite(Path.Combine(folderPath, $"{k + 1:000000000}.png"));

                    encoded.SaveTo(stream);
                }
            });

            status.PercentComplete = 1;
        }

        /// <summary>
        /// Picks the normal or emphasized style and background from the settings. With
        /// UseHighlighterColor and a highlighter matching the designation's id, normal lines get
        /// highlighter-coloured text on the normal background colour. Emphasized lines swap the
        /// two, using black when BackgroundFill is not a ColorBrush. Without a match, the settings'
        /// own style and fill are used unchanged.
        /// </summary>
        private TranscriptLineRenderRange CreateRenderRange(IReadOnlyArray<TranscriptLine> lines, Designation designation, bool isEmphasized, bool useForKeyframes, ScrollingTextSettings settings)
        {
            var style = isEmphasized ? settings.EmphasizedTextStyle : settings.TextStyle;
            var background = isEmphasized ? settings.EmphasizedBackgroundFill : settings.BackgroundFill;

            if (settings.UseHighlighterColor)
            {
                var highlighterId = designation.Limit.HighlighterId;
                var highlighter = TranscriptToolkit.Highlighters.FirstOrDefault(h => h.Id == highlighterId);

                if (highlighter is not null)
                {
                    var backgroundColor = isEmphasized ? highlighter.Color : (settings.BackgroundFill as ColorBrush)?.PredominantColor ?? Colors.Black;
                    var textColor = isEmphasized ? (settings.BackgroundFill as ColorBrush)?.PredominantColor ?? Colors.Black : highlighter.Color;

                    // Recolouring is done on clones, so the style and brush held by the settings
                    // keep their colours for the other ranges.
                    style = (TextStyle)style.Clone(true);
                    background = background.Clone(true);

                    // A fill or background that is not a ColorBrush is replaced by a new
                    // SolidColorBrush, since only a ColorBrush exposes PredominantColor.
                    var textBrush = style.Fill as ColorBrush;

                    if (textBrush is null)
                    {
                        textBrush = new SolidColorBrush();
                        style.Fill = textBrush;
                    }

                    textBrush.PredominantColor = textColor;

                    var backgroundBrush = background as ColorBrush;

                    if (backgroundBrush is null)
                    {
                        backgroundBrush = new SolidColorBrush();
                        background = backgroundBrush;
                    }

                    backgroundBrush.PredominantColor = backgroundColor;
                }
            }

            return new TranscriptLineRenderRange(lines, style, background, useForKeyframes);
        }

        /// <summary>
        /// Draws every line of every range into its own image and fills each range's Images array.
        /// It returns a render whose OffsetY animation scrolls through the key range's lines, and
        /// progress is only ever set to complete.
        /// </summary>
        private static TranscriptLineRender RenderLines(IReadOnlyArray<TranscriptLineRenderRange> ranges, float resolutionScale, ScrollingTextSettings settings, IExecutionStatus status)
        {
            var lineSpacing = settings.LineSpacing;
            var maxTextWidth = 0;

            float rowHeight = 0;
            // The key range is the first range marked for key frames, and WriteFrames always adds
            // exactly one. offset counts the lines of all ranges before it, which are the lines
            // borrowed from preceding designations.
            var keyFramesRange = ranges.FirstOrDefault(r => r.UseForKeyFrames);
            var keyFramesIndex = ranges.IndexOf(keyFramesRange!);
            var frameLines = ranges.Take(keyFramesIndex).ToReadOnly();
            var offset = frameLines.Sum(r => r.Lines.Count);

            foreach (var range in ranges)
            {
                using var paint = range.TextStyle.ToSKPaint();

                paint.FilterQuality = SKFilterQuality.None;
                paint.IsAntialias = true;
                paint.Style = SKPaintStyle.Fill;
                paint.TextAlign = SKTextAlign.Left;
                // Every range uses the base text style's font size scaled by resolutionScale, so
                // normal and emphasized lines share one text size.
                paint.TextSize = settings.TextStyle.Format.FontSize * resolutionScale;

                // Store these metrics outside of parallel loops
                // These are calculated based on settings, not individual lines
                rowHeight = paint.FontMetrics.Descent - paint.FontMetrics.Ascent + paint.FontMetrics.Leading;
                // rowHeight is recomputed for each range, and the last range's value is the one
                // kept. A baseline at -Ascent puts the font's ascent at the top of the image.
                var textY = -paint.FontMetrics.Ascent;
                var textHeight = rowHeight.ToInt32();
                // The width of "8" is used as the width of every digit when page numbers are laid
                // out.
                var digitWidth = paint.MeasureText("8");
                // The last line's page is taken as the largest and sets the width reserved for
                // page digits; an empty range uses 1.
                var maxPage = range.Lines.LastOrDefault()?.Page ?? 1;
                var maxPageWidth = maxPage.CountDigits() * digitWidth;
                var pgLnSeparatorWidth = paint.MeasureText(":");
                var pgLnGapWidth = settings.PageLineGapWidth;

                // Each iteration writes only its own slot of Images, and the shared maximum width
                // is updated under a lock.
                Parallel.For(0, range.Lines.Count, i =>
                {
                    var line = range.Lines[i];
                    var lineWidth = 0F;
                    float pgLnXOffset = 0F;
                    float pgLnWidth = 0F;
                    var text = line.PrefixedText;
                    string? pageLine = null;

                    if (settings.IncludePageLines)
                    {
                        var pageLineWidth = 2F * digitWidth; // max page line chars = 2
                        var pageDigitCount = line.Page.CountDigits();
                        var pageDigitsWidth = pageDigitCount * digitWidth;
                        // Shorter page numbers are shifted right by the missing digits; for
                        // example, a largest page of 123 and page 7 give an offset of two digit
                        // widths.
                        var offsetWidth = maxPageWidth - pageDigitsWidth;

                        pageLine = line.PageLine.ToString();
                        pgLnXOffset = offsetWidth;

                        // The line text starts after the padding, the page digits, the separator,
                        // room for two line digits and the configured gap.
                        pgLnWidth = offsetWidth + pageDigitsWidth + pgLnSeparatorWidth + pageLineWidth + pgLnGapWidth;

                        lineWidth += pgLnWidth;
                    }

                    // Lines without a speaker caption are moved right by SpeakerOutdent, which
                    // leaves captioned lines further left.
                    if (settings.SpeakerOutdent > 0 && !line.HasSpeakerCaption())
                    {
                        lineWidth += settings.SpeakerOutdent;
                    }

                    // The image is at least 10 pixels wide, so even an empty line gets a surface
                    // with a nonzero width.
                    var textWidth = Math.Max(10, (int)(lineWidth + paint.MeasureText(text))); // at least 10 pixels

                    // Ranges are processed one after another, each by its own Parallel.For, so
                    // locking on the current range covers every concurrent writer of maxTextWidth.
                    lock (range)
                    {
                        if (textWidth > maxTextWidth)
                        {
                            maxTextWidth = textWidth;
                        }
                    }

                    // Create surface and render all the text, including page & line number
                    using var surface = SKSurface.Create(new SKImageInfo(textWidth, textHeight));
                    var canvas = surface.Canvas;

                    // The surface is cleared to transparent so that only glyphs are drawn;
                    // SaveFrames paints the row backgrounds separately.
                    canvas.Clear(new SKColor(0x00000000));

                    if (settings.IncludePageLines)
                    {
                        Guard.IsNotNull(pageLine);

                        canvas.DrawText(pageLine, pgLnXOffset, textY, paint);
                    }

                    canvas.DrawText(text, lineWidth, textY, paint);

                    // Each snapshot is paired with its line by TranscriptLineRender and later
                    // disposed by WriteFrames.
                    range.Images[i] = surface.Snapshot();
                });
            }

            // Line spacing is applied after drawing, so it makes rows taller without changing the
            // images; SaveFrames centres each image within its taller row.
            rowHeight *= lineSpacing;

            var render = new TranscriptLineRender(ranges)
            {
                RowHeight = rowHeight,
                MaxLineWidth = maxTextWidth,
            };

            var transitionDuration = settings.LineTransitionDuration.TotalMilliseconds;
            var transitionOffset = settings.LineTransitionOffset.TotalMilliseconds;
            // With smooth scrolling, key frames use linear easing and the shift spans
            // LineTransitionDuration. Otherwise both timings are zeroed and Easing.None is used.
            var easingFunction = (EasingFunction?)Easing.Linear;
            // Starting at offset rows puts the first key line at baseOffset under the layout
            // SaveFrames uses.
            var initialOffset = offset * rowHeight;

            if (!settings.UseSmoothScrolling)
            {
                transitionDuration = 0;
                transitionOffset = 0;
                easingFunction = Easing.None;
            }

            // The offset is held at the first key line's position from time zero until that line
            // starts.
            var keyFramesStartTime = keyFramesRange!.Lines.FirstOrDefault()?.VideoStartTime ?? TimeSpan.Zero;
            var keyFrames = new List<AnimatablePropertyKeyFrame<TranscriptLineRender, IBoxed<float>>>
            {
                render.OffsetYAnimation.CreateKeyFrame(initialOffset.Box(), TimeSpan.Zero),
                render.OffsetYAnimation.CreateKeyFrame(initialOffset.Box(), keyFramesStartTime)
            };

            for (var i = 0; i < render.Lines.Count; i++)
            {
                var line = render.Lines[i];

                if (line.Range.UseForKeyFrames)
                {
                    // Each key line gets a pair of frames holding its offset: one at its start
                    // plus the transition duration, and one 1 ms before it stops. A negative
                    // duration clamps the start back to the line start, and a start at or past the
                    // end frame is moved to 1 ms before it.
                    var lineStartTimeMs = line.Line.VideoStartTime.TotalMilliseconds + transitionDuration;
                    var lineEndTimeMs = line.Line.VideoStopTime.TotalMilliseconds - 1;

                    if (lineStartTimeMs < line.Line.VideoStartTime.TotalMilliseconds)
                    {
                        lineStartTimeMs = line.Line.VideoStartTime.TotalMilliseconds;
                    }
                    else if (lineStartTimeMs >= lineEndTimeMs)
                    {
                        lineStartTimeMs = lineEndTimeMs - 1;
                    }

                    // Both frames move earlier by LineTransitionOffset. For example, a line spoken
                    // from 10000 to 12000 ms with a duration of 300 and an offset of 100 gives
                    // frames at 10200 and 11899.
                    lineStartTimeMs -= transitionOffset;
                    lineEndTimeMs -= transitionOffset;

                    var keyFrame = render.OffsetYAnimation.CreateKeyFrame(initialOffset.Box(), TimeSpan.FromMilliseconds(lineStartTimeMs), easingFunction);
                    keyFrames.Add(keyFrame);

                    var keyFrameEnd = render.OffsetYAnimation.CreateKeyFrame(initialOffset.Box(), TimeSpan.FromMilliseconds(lineEndTimeMs));
                    keyFrames.Add(keyFrameEnd);

                    // Each following key line sits one row further down; for example, with 3
                    // borrowed lines before and rows of 45, the first key line uses 135 and the
                    // second 180.
                    initialOffset += render.RowHeight;
                }
            }

            ((IndexedList<AnimatablePropertyKeyFrame<TranscriptLineRender, IBoxed<float>>>)render.OffsetYAnimation.KeyFrames).SetItems(keyFrames.AsReadOnlyArray());

            status.PercentComplete = 1;

            return render;
        }

        private ITranscriptToolkit TranscriptToolkit { get; }

        private IMediaProvider MediaProvider { get; }

        /// <summary>
        /// Holds the ordered, flattened rendered lines of all ranges together with the animated
        /// vertical offset; it is built only after every range's images are filled.
        /// </summary>
        private class TranscriptLineRender
        {
            public TranscriptLineRender(IReadOnlyArray<TranscriptLineRenderRange> ranges)
            {
                var lines = new List<RenderedTranscriptLine>();

                foreach (var range in ranges)
                {
                    for (var i = 0; i < range.Lines.Count; i++)
                    {
                        lines.Add(new RenderedTranscriptLine(range.Lines[i], range.Images[i], range));
                    }
                }

                Lines = lines.AsReadOnlyArray();

                // The animation reads and writes OffsetY on this instance through
                // TranscriptLineRenderYProperty. SaveFrames samples it by time rather than reading
                // OffsetY directly.
                OffsetYAnimation = PropertyAnimation.Create<TranscriptLineRender, IBoxed<float>>(new TranscriptLineRenderYProperty());
                OffsetYAnimation.Target = this;
            }

            public IReadOnlyArray<RenderedTranscriptLine> Lines { get; }

            public float OffsetY { get; set; }

            public float MaxLineWidth { get; set; }

            public float RowHeight { get; set; }

            public IPropertyAnimation<TranscriptLineRender, IBoxed<float>> OffsetYAnimation { get; }

            /// <summary>
            /// Pairs one transcript line with its image and with the range that supplies its
            /// background colour.
            /// </summary>
            public readonly struct RenderedTranscriptLine
            {
                public RenderedTranscriptLine(TranscriptLine line, SKImage image, TranscriptLineRenderRange range)
                {
                    Line = line;
                    Image = image;
                    Range = range;
                }

                public TranscriptLineRenderRange Range { get; }

                public TranscriptLine Line { get; }

                public SKImage Image { get; }
            }
        }

        /// <summary>
        /// Holds one contiguous run of lines from a single designation, with the style and
        /// background chosen for it. Images has one slot per line, filled by RenderLines at the
        /// same index.
        /// </summary>
        private class TranscriptLineRenderRange
        {
            public TranscriptLineRenderRange(IReadOnlyArray<TranscriptLine> lines, TextStyle style, Brush background, bool useForKeyframes)
            {
                Lines = lines;
                Images = new SKImage[lines.Count];
                TextStyle = style;
                Background = background;
                UseForKeyFrames = useForKeyframes;
            }

            public bool UseForKeyFrames { get; }

            public Brush Background { get; set; }

            public TextStyle TextStyle { get; }

            public IReadOnlyArray<TranscriptLine> Lines { get; }

            public SKImage[] Images { get; }
        }

        /// <summary>
        /// Binds the animation to TranscriptLineRender.OffsetY, boxing the float on read and
        /// unboxing it on write.
        /// </summary>
        private class TranscriptLineRenderYProperty : AnimatablePropertyBase<TranscriptLineRender, IBoxed<float>>
        {
            public TranscriptLineRenderYProperty()
            {
            }

            public override void SetValue(TranscriptLineRender instance, IBoxed<float> value)
            {
                instance.OffsetY = value.Value;
            }

            public override IBoxed<float> GetValue(TranscriptLineRender instance)
            {
                return instance.OffsetY.Box();
            }
        }
    }
}
