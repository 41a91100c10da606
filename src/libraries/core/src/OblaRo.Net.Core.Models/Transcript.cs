using OblaRo.Collections;
using OblaRo.Transcripts;
using System.IO;

namespace OblaRo.Models
{
    public class Transcript
    {
        public string FilePath { get; set; } = string.Empty;

        public bool FileExists => File.Exists(FilePath);

        /// <summary>The lines in page and line order; their video times are relative to their segment's video.</summary>
        public IReadOnlyArray<TranscriptLine> Lines { get; set; } = ReadOnlyArray<TranscriptLine>.Empty;
    }
}
