using System;
using System.Threading.Tasks;

namespace OblaRo.Threading
{
    public static class TaskHelper
    {
        /// <summary>Runs the action now and returns its completion, or its fault, as a task.</summary>
        public static Task InvokeAndReturnAsTask<T>(Action<T> action, T argument)
        {
            try
            {
                action(argument);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }
}
