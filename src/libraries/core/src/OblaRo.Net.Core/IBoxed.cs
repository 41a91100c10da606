namespace OblaRo
{
    /// <summary>A value held in a reference, so it can travel where a reference type is expected.</summary>
    public interface IBoxed<T>
    {
        T Value { get; }
    }

    public sealed class Box<T> : IBoxed<T>
    {
        public Box(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class BoxExtensions
    {
        public static IBoxed<float> Box(this float value)
        {
            return new Box<float>(value);
        }
    }
}
