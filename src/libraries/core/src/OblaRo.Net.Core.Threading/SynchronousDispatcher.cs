/*
 * Checks thread affinity. ThreadLocal lazily gives each thread its own dispatcher, which records
 * that thread's managed id. The check therefore fails only when a dispatcher obtained on one
 * thread is later called from another.
 */
using System;
using System.Threading;

namespace OblaRo.Threading
{
    public interface IDispatcher
    {
        void ThrowIfNotSynchronized();
    }

    /// <summary>A dispatcher bound to the thread that first uses it.</summary>
    public class SynchronousDispatcher : IDispatcher
    {
        private static readonly ThreadLocal<SynchronousDispatcher> PerThread = new(() => new SynchronousDispatcher());

        private readonly int _threadId = Environment.CurrentManagedThreadId;

        /// <summary>The dispatcher of the calling thread.</summary>
        public static IDispatcher Default => PerThread.Value!;

        public void ThrowIfNotSynchronized()
        {
            if (Environment.CurrentManagedThreadId != _threadId)
            {
                throw new InvalidOperationException("Called from a thread other than the dispatcher's.");
            }
        }
    }
}
