/*
 * Holds named, colored highlighters. Code using the class directly gets the mutable list, while
 * code using the interface gets the same list as a read-only enumerable.
 */
using System.Collections.Generic;
using OblaRo.Drawing;

namespace OblaRo.Transcripts
{
    public class Highlighter
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public Color Color { get; set; }
    }

    public interface ITranscriptToolkit
    {
        IEnumerable<Highlighter> Highlighters { get; }
    }

    /// <summary>The transcript tools of the open case, with its highlighters.</summary>
    public class TranscriptToolkit : ITranscriptToolkit
    {
        public List<Highlighter> Highlighters { get; } = new();

        IEnumerable<Highlighter> ITranscriptToolkit.Highlighters => Highlighters;
    }
}
