/*
 * Runs an external ffmpeg process to turn a numbered image sequence into a video, reporting
 * progress and honouring cancellation through the IExecutionStatus. Options are added only when
 * the parameters set them. Progress comes from ffmpeg's key=value stream on standard output, while
 * standard error is collected for the failure message.
 */
using OblaRo.Threading;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    /// <summary>Encodes frames by running the ffmpeg program found on the PATH.</summary>
    public class FFmpegEncoder : IAudiovisualEncoder
    {
        public async Task EncodeFramesToVideo(string framesPattern, string outputPath, EncodingParameters parameters, IExecutionStatus status)
        {
            // The expected frame count is the number of files in the pattern's folder with the
            // same extension. It is the denominator for progress.
            var frameCount = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(framesPattern))!, "*" + Path.GetExtension(framesPattern)).Length;
            var startInfo = new ProcessStartInfo("ffmpeg")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };

            // ArgumentList passes each argument separately, so paths with spaces need no quoting.
            var arguments = startInfo.ArgumentList;

            // -y overwrites the output, the error loglevel and -nostats limit stderr to errors,
            // and -progress pipe:1 writes frame=N lines to stdout.
            foreach (var argument in new[] { "-y", "-hide_banner", "-loglevel", "error", "-nostats", "-progress", "pipe:1" })
            {
                arguments.Add(argument);
            }

            // -framerate comes before -i so that it applies to the image input. FrameRate.ToString
            // gives a fraction such as 30000/1001.
            AddOption("-framerate", parameters.VideoFramesPerSecond?.ToString());
            AddOption("-i", framesPattern);
            AddOption("-c:v", parameters.VideoCodec);
            AddOption("-pix_fmt", parameters.PixelFormat);
            AddOption("-crf", parameters.ConstantRateFactor?.ToString(CultureInfo.InvariantCulture));
            arguments.Add(outputPath);

            using var process = Process.Start(startInfo)!;
            // Cancelling kills ffmpeg and its child processes. The output then ends, which ends
            // the loop below.
            using var cancellation = status.CancellationToken.Register(() => process.Kill(true));
            // Stderr is drained alongside stdout so that neither pipe fills up and stalls the
            // process.
            var errorTask = process.StandardError.ReadToEndAsync();
            string? line;

            while ((line = await process.StandardOutput.ReadLineAsync().ConfigureAwait(false)) is not null)
            {
                // For example, frame=120 with 240 counted files gives 0.5. The value is capped at
                // 1 in case ffmpeg reports more frames than were counted. With no files counted,
                // progress is not updated.
                if (frameCount > 0 && line.StartsWith("frame=", StringComparison.Ordinal) && int.TryParse(line.AsSpan(6), out var frame))
                {
                    status.PercentComplete = Math.Min(1F, (float)frame / frameCount);
                }
            }

            await process.WaitForExitAsync().ConfigureAwait(false);
            // A killed process is reported as cancellation rather than as an exit-code failure.
            status.CancellationToken.ThrowIfCancellationRequested();

            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"ffmpeg failed with exit code {process.ExitCode}: {(await errorTask.ConfigureAwait(false)).Trim()}");
            }

            // Set explicitly because the last progress line may not reach the counted total.
            status.PercentComplete = 1;

            void AddOption(string name, string? value)
            {
                if (value is not null)
                {
                    arguments.Add(name);
                    arguments.Add(value);
                }
            }
        }
    }
}
