/*
 * Waits a given number of microseconds by polling a Stopwatch, yielding the thread on each pass.
 */
using System.Diagnostics;

namespace Wpf.Ui.Demo.Simple.Common
{
    public static class MicrosecondDelay
    {
        /// <summary>等待指定的微秒数（高精度计时，等待期间让出 CPU）。</summary>
        public static void DelayMicroseconds(int microseconds)
        {
            // With a 10 MHz Stopwatch.Frequency, 250 µs becomes 2500 ticks. Zero or negative input
            // returns at once.
            long ticks = (long)(microseconds * (Stopwatch.Frequency / 1_000_000.0));
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedTicks < ticks)
            {
                Thread.Yield();
            }
        }
    }
}
