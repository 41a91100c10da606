using System;

namespace OblaRo.Drawing.Animation
{
    public class AnimatablePropertyKeyFrame<TOwner, TValue>
    {
        public AnimatablePropertyKeyFrame(TValue value, TimeSpan time, EasingFunction? easing = null)
        {
            Value = value;
            Time = time;
            Easing = easing ?? Animation.Easing.Linear;
        }

        public TValue Value { get; set; }

        public TimeSpan Time { get; set; }

        /// <summary>Shapes the approach from the previous key frame to this one.</summary>
        public EasingFunction Easing { get; set; }
    }
}
