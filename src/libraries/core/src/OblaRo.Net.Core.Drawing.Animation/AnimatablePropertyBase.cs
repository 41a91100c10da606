/*
 * Abstract accessor that reads and writes one value on an owner instance.
 */
namespace OblaRo.Drawing.Animation
{
    public abstract class AnimatablePropertyBase<TOwner, TValue>
    {
        public abstract void SetValue(TOwner instance, TValue value);

        public abstract TValue GetValue(TOwner instance);
    }
}
