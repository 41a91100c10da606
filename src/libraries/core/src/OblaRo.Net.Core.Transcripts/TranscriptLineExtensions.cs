using OblaRo.Collections;
using OblaRo.Models;
using System;
using System.Linq;

namespace OblaRo.Transcripts
{
    public static class TranscriptLineExtensions
    {
        /// <summary>
        /// The index of the line playing at <paramref name="videoTime"/> in the deposition's video: the segment that has begun by then
        /// turns it into a time in that segment's video, and the last line starting by that time is playing; -1 before the first line.
        /// </summary>
        public static int FindLineIndex(this IReadOnlyArray<TranscriptLine> lines, TimeSpan videoTime, IReadOnlyArray<DepositionSegment> depositionSegments)
        {
            var segment = depositionSegments.LastOrDefault(s => s.Limit.StartTime <= videoTime);
            var segmentTime = videoTime - (segment?.Limit.StartTime ?? TimeSpan.Zero);
            var index = -1;

            while (index + 1 < lines.Count && lines[index + 1].VideoStartTime <= segmentTime)
            {
                index++;
            }

            return index;
        }
    }
}
