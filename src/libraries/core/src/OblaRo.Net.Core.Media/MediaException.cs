/*
 * Two exception types for the media layer: one wraps an underlying failure with its own message,
 * the other always carries one fixed message.
 */
using System;

namespace OblaRo.Media
{
    public class MediaException : Exception
    {
        public MediaException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class ReferenceRequiredException : Exception
    {
        public ReferenceRequiredException()
            : base("A reference to the open media must be held.")
        {
        }
    }
}
