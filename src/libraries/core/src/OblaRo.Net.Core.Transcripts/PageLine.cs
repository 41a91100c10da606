/*
 * A transcript position with equality and hashing over both numbers, a strict ordering, and
 * "page:line" text.
 */
using System;

namespace OblaRo.Transcripts
{
    /// <summary>A line of a transcript page, ordered by page then line.</summary>
    public readonly struct PageLine : IEquatable<PageLine>
    {
        public PageLine(int page, int line)
        {
            Page = page;
            Line = line;
        }

        public int Page { get; }

        public int Line { get; }

        public bool Equals(PageLine other)
        {
            return Page == other.Page && Line == other.Line;
        }

        public override bool Equals(object? obj)
        {
            return obj is PageLine other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Page, Line);
        }

        public static bool operator ==(PageLine left, PageLine right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PageLine left, PageLine right)
        {
            return !left.Equals(right);
        }

        public static bool operator <(PageLine left, PageLine right)
        {
            // Compares page first: 3:40 < 4:1, and the line decides only when the pages are equal.
            return left.Page < right.Page || (left.Page == right.Page && left.Line < right.Line);
        }

        public static bool operator >(PageLine left, PageLine right)
        {
            // Defined through < with the operands swapped, so both operators stay consistent;
            // equal positions are neither less nor greater.
            return right < left;
        }

        public override string ToString()
        {
            return $"{Page}:{Line}";
        }
    }
}
