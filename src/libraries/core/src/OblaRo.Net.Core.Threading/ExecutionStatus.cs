/*
 * Reports progress for long-running work: callers set a fraction and a message, read the time
 * elapsed since construction and watch a cancellation token. ToRange gives a sub-step a child
 * status whose own 0..1 progress maps into a slice of the parent's, so nested steps add up to one
 * overall figure. The child shares the parent's token and message, but its stopwatch starts when
 * the child is created.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace OblaRo.Threading
{
    public interface IExecutionStatus
    {
        float PercentComplete { get; set; }

        string Message { get; set; }

        CancellationToken CancellationToken { get; }

        TimeSpan ExecutionTime { get; }

        /// <summary>A child status whose 0..1 progress fills the next <paramref name="portion"/> of this one.</summary>
        IExecutionStatus ToRange(float portion);
    }

    public class ExecutionStatus : IExecutionStatus
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public ExecutionStatus(CancellationToken cancellationToken = default)
        {
            CancellationToken = cancellationToken;
        }

        public virtual float PercentComplete { get; set; }

        public virtual string Message { get; set; } = string.Empty;

        public CancellationToken CancellationToken { get; }

        public TimeSpan ExecutionTime => _stopwatch.Elapsed;

        /// <summary>
        /// The slice starts at the parent's current progress, so call this just before each step.
        /// For example, at 0.4 with portion 0.5, child progress 0.5 sets the parent to 0.65.
        /// </summary>
        public IExecutionStatus ToRange(float portion)
        {
            return new RangeStatus(this, PercentComplete, portion);
        }

        private sealed class RangeStatus : ExecutionStatus
        {
            private readonly IExecutionStatus _parent;
            private readonly float _start;
            private readonly float _portion;
            private float _percentComplete;

            public RangeStatus(IExecutionStatus parent, float start, float portion) : base(parent.CancellationToken)
            {
                _parent = parent;
                _start = start;
                _portion = portion;
            }

            public override float PercentComplete
            {
                get => _percentComplete;
                set
                {
                    _percentComplete = value;
                    // Only the forwarded value is clamped; the child's own getter returns the raw
                    // value, even when it lies outside 0..1.
                    _parent.PercentComplete = _start + _portion * Math.Clamp(value, 0, 1);
                }
            }

            public override string Message
            {
                get => _parent.Message;
                set => _parent.Message = value;
            }
        }
    }
}
