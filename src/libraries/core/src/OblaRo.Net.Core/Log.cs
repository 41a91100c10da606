using System;
using System.Diagnostics;

namespace OblaRo
{
    public enum LogAspect
    {
        General,
        Renderer,
        MemoryLeak
    }

    public static class Log
    {
        /// <summary>Logs an exception that was caught; <paramref name="handled"/> says the caller carries on.</summary>
        public static void Handle(Exception ex, LogAspect aspect, bool handled)
        {
            Trace.WriteLine($"[{aspect}] {(handled ? "handled" : "unhandled")} {ex}");
        }

        public static void DebugOut(string message)
        {
            Debug.WriteLine(message);
        }
    }
}
