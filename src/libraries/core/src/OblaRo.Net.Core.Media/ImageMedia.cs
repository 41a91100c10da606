/*
 * Reference-counted lifetime for an opened image. Open runs the subclass's OpenInternal, then
 * marks the media open and registers it with the context. Close either closes at once or, while
 * references are held, only marks a close as pending. Each MediaReference from
 * TryHoldReferenceIfAny decrements the count when disposed, and the release that drops the count
 * to zero with a close pending runs the actual close. The three state fields are read and written
 * only under Lock().
 */
using OblaRo.Spatial;
using OblaRo.Threading;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace OblaRo.Media
{
    /// <summary>
    /// An image opened from the source in its parameters. Its data is used while a reference is held;
    /// a close asked for while references are held runs when the last one is released.
    /// </summary>
    public abstract class ImageMedia : DisposableObject, IImageMedia
    {
        private int _references;
        private bool _isOpen;
        private bool _closePending;

        protected ImageMedia(IImageParameters parameters, IMediaContext mediaContext)
        {
            Parameters = parameters;
            MediaContext = mediaContext;
        }

        public IImageParameters Parameters { get; }
        public IMediaContext MediaContext { get; }
        public int DesiredVerticalResolution { get; set; } = 4096;
        public SizeI Resolution { get; protected set; }
        public Size Size => Resolution.ToSize();

        public async Task Open(IExecutionStatus status)
        {
            await OpenInternal(status);
            using (Lock())
            {
                _isOpen = true;
                // Reopening clears a close still waiting on references, so releasing those
                // references later does not close the reopened media.
                _closePending = false;
            }
            MediaContext.OnMediaOpened(this);
        }

        public Task Close()
        {
            using (Lock())
            {
                // Closing media that is not open, or that already has a close pending, does
                // nothing.
                if (!_isOpen)
                    return Task.CompletedTask;

                _isOpen = false;
                if (_references > 0)
                {
                    _closePending = true;
                    return Task.CompletedTask;
                }
            }
            // Runs after the lock is left, so the context notification and CloseInternal happen
            // outside it.
            return CloseNow();
        }

        public bool TryHoldReferenceIfAny(out IMediaReference reference)
        {
            using (Lock())
            {
                // A reference is still granted while a close is pending, because the data stays
                // loaded until the last reference goes.
                if (!_isOpen && !_closePending)
                {
                    reference = null!;
                    return false;
                }
                _references++;
            }
            reference = new MediaReference(this);
            return true;
        }

        public abstract void Save(Stream destination);
        public abstract void Edit(Action<IImageContext> edit);
        protected abstract Task OpenInternal(IExecutionStatus status);
        protected abstract Task CloseInternal();

        private async Task CloseNow()
        {
            // The context drops the media from its open list before the data is released.
            MediaContext.OnMediaClosed(this);
            await CloseInternal();
        }

        private ValueTask ReleaseReference()
        {
            using (Lock())
            {
                // Decrements first. Only the release that reaches zero with a close pending
                // continues, and clearing the flag here makes the close run once.
                if (--_references > 0 || !_closePending)
                    return default;
                _closePending = false;
            }
            return new ValueTask(CloseNow());
        }

        private sealed class MediaReference : IMediaReference
        {
            private ImageMedia? _media;

            public MediaReference(ImageMedia media)
            {
                _media = media;
            }

            public ValueTask DisposeAsync()
            {
                // Exchange nulls the field atomically, so disposing the same reference twice
                // releases the count only once.
                return Interlocked.Exchange(ref _media, null)?.ReleaseReference() ?? default;
            }
        }
    }
}
