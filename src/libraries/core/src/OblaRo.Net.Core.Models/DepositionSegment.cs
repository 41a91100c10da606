namespace OblaRo.Models
{
    /// <summary>One video of a deposition; its limit's start time is where it begins in the deposition's video time.</summary>
    public class DepositionSegment
    {
        public Deposition? Parent { get; set; }

        public Limit Limit { get; set; } = new();
    }
}
