/*
 * Times from construction and writes the label with the elapsed milliseconds, to two decimals at
 * most, to debug output on Stop.
 */
using System.Diagnostics;

namespace OblaRo
{
    public class PerformanceTimer
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public static PerformanceTimer StartNew()
        {
            return new PerformanceTimer();
        }

        public void Stop(string label)
        {
            _stopwatch.Stop();
            Log.DebugOut($"{label}: {_stopwatch.Elapsed.TotalMilliseconds:0.##} ms");
        }
    }
}
