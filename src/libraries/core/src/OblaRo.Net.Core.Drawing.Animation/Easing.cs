namespace OblaRo.Drawing.Animation
{
    /// <summary>Maps the linear progress (0 to 1) towards a key frame onto the eased progress.</summary>
    public delegate float EasingFunction(float progress);

    public static class Easing
    {
        public static readonly EasingFunction Linear = progress => progress;

        /// <summary>Holds the previous value and jumps to the key frame's value at its time.</summary>
        public static readonly EasingFunction None = progress => progress < 1 ? 0 : 1;
    }
}
