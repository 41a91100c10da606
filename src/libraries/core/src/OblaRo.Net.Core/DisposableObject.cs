using System;
using System.Threading;

namespace OblaRo
{
    /// <summary>Base of objects that release resources once, and guard their state with a reentrant lock.</summary>
    public abstract class DisposableObject : IDisposable
    {
        private readonly object _sync = new();

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>Takes the object's lock until the result is disposed; a shared request takes the same lock.</summary>
        public IDisposable Lock(bool shared = false)
        {
            Monitor.Enter(_sync);
            return Disposable.Create(() => Monitor.Exit(_sync));
        }
    }
}
