/*
 * Create wraps a property accessor in an animation whose key frames are kept in an IndexedList.
 * TryGetInterpolatedValue finds the pair of frames around a time. It blends their values with the
 * later frame's easing, falling back to the first or last frame outside their span.
 */
using OblaRo.Collections;
using System;
using System.Collections.Generic;

namespace OblaRo.Drawing.Animation
{
    public static class PropertyAnimation
    {
        public static IPropertyAnimation<TOwner, TValue> Create<TOwner, TValue>(AnimatablePropertyBase<TOwner, TValue> property)
        {
            return new PropertyAnimation<TOwner, TValue>(property);
        }
    }

    internal sealed class PropertyAnimation<TOwner, TValue> : IPropertyAnimation<TOwner, TValue>
    {
        private readonly IndexedList<AnimatablePropertyKeyFrame<TOwner, TValue>> _keyFrames = new();

        public PropertyAnimation(AnimatablePropertyBase<TOwner, TValue> property)
        {
            Property = property;
        }

        public AnimatablePropertyBase<TOwner, TValue> Property { get; }

        public TOwner? Target { get; set; }

        public IReadOnlyList<AnimatablePropertyKeyFrame<TOwner, TValue>> KeyFrames => _keyFrames;

        /// <summary>
        /// Builds a frame with the given value and time, using linear easing when none is given;
        /// the frame is not placed in KeyFrames here.
        /// </summary>
        public AnimatablePropertyKeyFrame<TOwner, TValue> CreateKeyFrame(TValue value, TimeSpan time, EasingFunction? easing = null)
        {
            return new AnimatablePropertyKeyFrame<TOwner, TValue>(value, time, easing);
        }

        public bool TryGetInterpolatedValue(TimeSpan time, out TValue value)
        {
            value = default!;

            if (_keyFrames.Count == 0)
            {
                return false;
            }

            // Finds the first frame strictly later than time; this relies on the frames being in
            // time order.
            var nextIndex = _keyFrames.FindIndex(k => k.Time > time);

            // 0 means time is before the first frame, so its value is used. -1 means time is at or
            // after the last frame, e.g. frames at 0s and 2s with time 5s, so the last value is
            // used.
            if (nextIndex <= 0)
            {
                value = (nextIndex == 0 ? _keyFrames[0] : _keyFrames[^1]).Value;

                return true;
            }

            var previous = _keyFrames[nextIndex - 1];
            var next = _keyFrames[nextIndex];
            // previous.Time is at most time and next.Time is greater, so the divisor is positive.
            // For example, frames at 1s and 3s with time 2s give progress 0.5.
            var progress = (float)((time - previous.Time) / (next.Time - previous.Time));

            // The easing of the frame being approached shapes this segment.
            value = Interpolate(previous.Value, next.Value, next.Easing(progress));

            return true;
        }

        private static TValue Interpolate(TValue from, TValue to, float progress)
        {
            // Only boxed floats are blended: from 10 to 20 at progress 0.25 gives 12.5.
            if (from is IBoxed<float> start && to is IBoxed<float> end)
            {
                return (TValue)(start.Value + ((end.Value - start.Value) * progress)).Box();
            }

            // Any other type holds the earlier value and switches to the later one only at
            // progress 1.
            return progress < 1 ? from : to;
        }
    }
}
