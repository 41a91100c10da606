using OblaRo.Transcripts;
using System;

namespace OblaRo.Models
{
    /// <summary>Where a record starts in the deposition video and which transcript lines it spans.</summary>
    public class Limit
    {
        public TimeSpan StartTime { get; set; }

        public PageLine FirstPageLine { get; set; }

        public PageLine LastPageLine { get; set; }

        public int HighlighterId { get; set; }
    }
}
