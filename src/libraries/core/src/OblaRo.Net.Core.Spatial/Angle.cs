using System;

namespace OblaRo.Spatial
{
    public readonly struct Angle
    {
        public Angle(double degrees)
        {
            Degrees = degrees;
        }

        public double Degrees { get; }

        /// <summary>True when the nearest quarter turn is 90° or 270°, so width and height swap.</summary>
        public bool IsTransposed => Math.Abs(Math.Round(Degrees / 90)) % 2 == 1;
    }
}
