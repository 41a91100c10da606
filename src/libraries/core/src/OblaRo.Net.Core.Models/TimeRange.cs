/*
 * An immutable span of video time given by its begin and end, with its length and a shifted copy.
 */
using System;

namespace OblaRo.Models
{
    public readonly struct TimeRange
    {
        public TimeRange(TimeSpan begin, TimeSpan end)
        {
            Begin = begin;
            End = end;
        }

        public TimeSpan Begin { get; }

        public TimeSpan End { get; }

        /// <summary>
        /// Not checked against order: begin 5s and end 3s give -2s.
        /// </summary>
        public TimeSpan Duration => End - Begin;

        /// <summary>The same range shifted by <paramref name="by"/>.</summary>
        public TimeRange Offset(TimeSpan by)
        {
            return new TimeRange(Begin + by, End + by);
        }
    }
}
