/*
 * Wraps a cleanup action as an IDisposable, so the cleanup can run at the end of a using block.
 */
using System;
using System.Threading;

namespace OblaRo
{
    public static class Disposable
    {
        /// <summary>A disposable that runs the action once, on its first Dispose.</summary>
        public static IDisposable Create(Action onDispose)
        {
            return new ActionDisposable(onDispose);
        }

        private sealed class ActionDisposable : IDisposable
        {
            private Action? _onDispose;

            public ActionDisposable(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose()
            {
                // Swapping the field to null atomically means only the first Dispose, even across
                // racing threads, gets the action and runs it; later calls find null.
                Interlocked.Exchange(ref _onDispose, null)?.Invoke();
            }
        }
    }
}
