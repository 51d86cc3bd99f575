/*
 * Carries a countdown's remaining time as event data, built from separate minute and second
 * counts.
 */
using System;
using System.Timers;

namespace GalvoMex.Utils
{
    public class EggTimerEventArgs : EventArgs
    {
        public TimeSpan TimeLeft { get; private set; }

        public EggTimerEventArgs(int minutesLeft, int secondsLeft)
        {
            // TimeSpan normalizes overflowing seconds, so 1 minute and 75 seconds becomes 2:15.
            TimeLeft = new TimeSpan(0, minutesLeft, secondsLeft);
        }
    }
}
