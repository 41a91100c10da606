using OblaRo.Drawing;
using System;

namespace OblaRo.Settings
{
    /// <summary>How a designation's transcript lines scroll in a transcript video.</summary>
    public class ScrollingTextSettings
    {
        /// <summary>The number of rows in the frame.</summary>
        public int LineCount { get; set; }

        /// <summary>The number of rows in the middle of the frame drawn with the emphasized style; 0 for none.</summary>
        public int EmphasizedLineCount { get; set; }

        public bool ShowAdjacentDesignationText { get; set; }

        public TextStyle TextStyle { get; set; } = null!;

        public TextStyle EmphasizedTextStyle { get; set; } = null!;

        public Brush BackgroundFill { get; set; } = null!;

        public Brush EmphasizedBackgroundFill { get; set; } = null!;

        /// <summary>Colours each designation's text (or, emphasized, its background) with its highlighter's colour.</summary>
        public bool UseHighlighterColor { get; set; }

        /// <summary>The row height as a multiple of the font's line height.</summary>
        public float LineSpacing { get; set; } = 1;

        public bool IncludePageLines { get; set; }

        public float PageLineGapWidth { get; set; }

        /// <summary>The indent of lines that do not start with a speaker caption.</summary>
        public float SpeakerOutdent { get; set; }

        public bool UseSmoothScrolling { get; set; }

        public TimeSpan LineTransitionDuration { get; set; }

        public TimeSpan LineTransitionOffset { get; set; }
    }
}
