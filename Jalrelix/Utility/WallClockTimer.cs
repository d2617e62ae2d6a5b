using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Measures elapsed local wall-clock time from construction or from the last Restart. It
    /// reports the span as a TimeSpan string.
    /// </summary>
    public class WallClockTimer
    {
        private DateTime m_start;

        public WallClockTimer()
        {
            Restart();
        }

        public void Restart()
        {
            m_start = DateTime.Now;
        }

        public override string ToString()
        {
            return Interval;
        }

        public string Interval
        {
            get
            {
                // The result uses TimeSpan's default format, for example "00:00:01.5000000".
                return (DateTime.Now - m_start).ToString();
            }
        }
    }
}
