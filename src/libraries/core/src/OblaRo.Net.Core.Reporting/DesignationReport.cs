/*
 * Data for a designation report: the depositions it covers, linked media by barcode, and scenes.
 * Each scene gives a deposition, a highlighter, a page-line range, a duration and its transcript
 * lines. Each line carries the media links that take effect at it. The classes hold values only,
 * and the report adds two display flags.
 */
using OblaRo.Models;
using OblaRo.Transcripts;

namespace OblaRo.Reporting
{
    public class DesignationReport : Report
    {
        public List<DesignationReportDeposition> Depositions { get; set; } = new();

        public List<DesignationReportLinkedMedia> LinkedMedia { get; set; } = new();

        public List<DesignationReportScene> Scenes { get; set; } = new();

        public bool ShowOnlyPageLines { get; set; }

        public bool ShowEditedLineLabels { get; set; }
    }

    public class DesignationReportDeposition
    {
        public string Name { get; set; } = string.Empty;

        public DateTime Date { get; set; }
    }

    public class DesignationReportLinkedMedia
    {
        public string Barcode { get; set; } = string.Empty;
    }

    public class DesignationReportScene
    {
        public int SceneId { get; set; }

        public string DepositionId { get; set; } = string.Empty;

        public Highlighter Highlighter { get; set; }

        public PageLineRange PageLineRange { get; set; } = new();

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// One entry per transcript line of the scene, each paired with its own media links.
        /// </summary>
        public List<DesignationReportSceneLine> Lines { get; set; } = new();
    }

    public class DesignationReportSceneLine
    {
        public TranscriptLine Line { get; set; }

        /// <summary>
        /// The links that take effect at this line. Each link either starts showing a piece of
        /// media from its start time or clears the media shown.
        /// </summary>
        public List<DesignationReportLineLink> LinkedMedia { get; set; } = new();
    }

    /// <summary>A piece of media shown from a line on, or the clearing of the media shown (<see cref="IsClear"/>).</summary>
    public class DesignationReportLineLink
    {
        public TimeSpan StartTime { get; set; }

        public bool IsClear { get; set; }

        /// <summary>
        /// Names the media to show.
        /// </summary>
        public string MediaId { get; set; } = string.Empty;
    }
}
