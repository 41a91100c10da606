using System;
using System.Threading;

namespace OblaRo
{
    public static class TimedLocker
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>Takes the monitor of <paramref name="gate"/>, or throws when it is not free in time.</summary>
        public static IDisposable Lock(object gate)
        {
            if (!Monitor.TryEnter(gate, Timeout))
            {
                throw new TimeoutException("The lock was not released in time.");
            }
            return Disposable.Create(() => Monitor.Exit(gate));
        }
    }
}
