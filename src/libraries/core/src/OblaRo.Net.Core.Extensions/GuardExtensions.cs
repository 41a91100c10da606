using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace OblaRo.Extensions
{
    public static class GuardExtensions
    {
        public static void IsNotNull<T>([NotNull] this T value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(typeof(T).Name);
            }
        }

        /// <summary>Lets the task run on without waiting; a fault is logged under the aspect, never thrown.</summary>
        public static void HandleFaulted(this ValueTask task, LogAspect aspect = LogAspect.General)
        {
            if (task.IsCompletedSuccessfully)
            {
                return;
            }
            task.AsTask().ContinueWith(
                t => Log.Handle(t.Exception!, aspect, true),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
