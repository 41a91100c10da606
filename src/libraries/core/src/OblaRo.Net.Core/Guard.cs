/*
 * Argument and state checks that throw the standard exception types.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace OblaRo
{
    public static class Guard
    {
        /// <summary>
        /// NotNull tells the compiler the value is non-null once this returns, so callers need no
        /// further null check.
        /// </summary>
        public static void IsNotNull([NotNull] object? value, string? name = null)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void IsTrue(bool condition, string? name = null)
        {
            if (!condition)
            {
                throw new ArgumentException("The condition is false.", name);
            }
        }

        /// <summary>
        /// DoesNotReturn lets flow analysis treat code after the call as unreachable.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowUnexpected(string? message = null)
        {
            throw new InvalidOperationException(message ?? "Unexpected state.");
        }
    }
}
