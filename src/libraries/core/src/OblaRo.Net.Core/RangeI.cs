/*
 * Integer range value: Empty is (0, -1), and any range whose End is below its Begin counts as
 * empty.
 */
namespace OblaRo
{
    /// <summary>An integer range whose ends are both inclusive.</summary>
    public readonly struct RangeI
    {
        public RangeI(int begin, int end)
        {
            Begin = begin;
            End = end;
        }

        public static RangeI Empty { get; } = new RangeI(0, -1);

        public int Begin { get; }

        public int End { get; }

        public int Length => End - Begin;

        public bool IsEmpty => End < Begin;
    }
}
