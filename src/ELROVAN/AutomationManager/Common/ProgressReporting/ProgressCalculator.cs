/*
 * Sets up the starting state for measuring transfer progress: a running stopwatch, the expected
 * byte total, and zeroed byte and speed readings.
 */
using System.Diagnostics;

namespace ELROVAN.AutomationManager.Common.ProgressReporting
{
    public class ProgressCalculator
    {
        private readonly Stopwatch _stopwatch;
        private long _lastMeasuredTime;
        private double _lastMeasuredBytes;
        private double _actualSpeed;
        private readonly double _bytesToReceive;

        public ProgressCalculator(double bytesToReceive)
        {
            _bytesToReceive = bytesToReceive;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            // Timing starts in the constructor, so this first reading is taken right away and is
            // close to zero milliseconds.
            _lastMeasuredTime = _stopwatch.ElapsedMilliseconds;
            _lastMeasuredBytes = 0;
            _actualSpeed = 0;
        }        
    }
}
