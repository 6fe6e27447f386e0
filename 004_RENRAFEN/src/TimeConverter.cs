/*
 * Converts a time span to minutes, counting leftover seconds as one more minute, then rounds up to
 * the step.
 */
using System;

namespace RENRAFEN
{
    public static class TimeConverter
    {
        public static int getDuration(DateTime _StartTime, DateTime _EndTime, int _RoundToMinute)
        {
            // Steps of zero or less give 0.
            if (_RoundToMinute <= 0) return 0;

            int Duration;
            TimeSpan Timespan = _EndTime - _StartTime;
            Duration = Timespan.Days * 1440 + Timespan.Hours * 60 + Timespan.Minutes + (Timespan.Seconds > 0 ? 1 : 0);


            while (Duration % _RoundToMinute != 0)
            {
                Duration++;
            }

            return Duration;
        }
    }
}
