using System;
using System.Collections.Generic;

namespace OblaRo.Drawing.Animation
{
    public interface IPropertyAnimation<TOwner, TValue>
    {
        TOwner? Target { get; set; }

        /// <summary>The key frames in time order.</summary>
        IReadOnlyList<AnimatablePropertyKeyFrame<TOwner, TValue>> KeyFrames { get; }

        AnimatablePropertyKeyFrame<TOwner, TValue> CreateKeyFrame(TValue value, TimeSpan time, EasingFunction? easing = null);

        /// <summary>The value at <paramref name="time"/>; false when there are no key frames.</summary>
        bool TryGetInterpolatedValue(TimeSpan time, out TValue value);
    }
}
