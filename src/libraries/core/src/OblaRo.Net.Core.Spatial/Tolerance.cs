namespace OblaRo.Spatial
{
    public enum OverlapCriteria
    {
        /// <summary>The two rectangles share an area; touching edges do not count.</summary>
        Area
    }

    public readonly struct Tolerance
    {
        private Tolerance(float amount)
        {
            Amount = amount;
        }

        /// <summary>The largest absolute difference still taken as equal.</summary>
        public float Amount { get; }

        public static Tolerance Offset(float amount)
        {
            return new Tolerance(amount);
        }
    }
}
