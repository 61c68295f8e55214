/*
 * Stopwatch that reports elapsed microseconds and refuses to run without a high-resolution
 * counter.
 */
using System;
using System.Diagnostics;

namespace MicroLibrary
{
    public class MicroStopwatch : Stopwatch
    {
        private readonly double microSecPerTick =
            1000000D / Frequency;

        public MicroStopwatch()
        {
            if (!IsHighResolution)
            {
                throw new Exception("On this system the high-resolution performance counter is not available");
            }
        }

        public long ElapsedMicroseconds => (long)(ElapsedTicks * microSecPerTick);
    }
}
