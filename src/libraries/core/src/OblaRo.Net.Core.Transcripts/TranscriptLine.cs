using System;
using System.Text.RegularExpressions;

namespace OblaRo.Transcripts
{
    public class TranscriptLine
    {
        private static readonly Regex SpeakerCaption = new(@"^\s*[A-Z][A-Z.'\- ]*:", RegexOptions.Compiled);

        public int Page { get; set; }

        public int Line { get; set; }

        public PageLine PageLine => new(Page, Line);

        /// <summary>The examination prefix, such as "Q" or "A"; empty when the line has none.</summary>
        public string Prefix { get; set; } = string.Empty;

        public bool IsPrefixed => !string.IsNullOrEmpty(Prefix);

        public string Text { get; set; } = string.Empty;

        public string PrefixedText => IsPrefixed ? $"{Prefix}. {Text}" : Text;

        public bool IsEdited { get; set; }

        public TimeSpan VideoStartTime { get; set; }

        public TimeSpan VideoStopTime { get; set; }

        /// <summary>Whether the line opens with a Q/A prefix or a speaker's label such as "MR. SMITH:".</summary>
        public bool HasSpeakerCaption()
        {
            return IsPrefixed || SpeakerCaption.IsMatch(Text);
        }
    }
}
