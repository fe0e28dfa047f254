using System;

namespace SWTOOLS
{
    public static partial class swtools
    {
        /// <summary>
        /// Microseconds since 01.01.1980 00:00, taken as the time stands: no time-zone conversion,
        /// as TimeToTime1980. Times before 1980 give negative values.
        /// </summary>
        public static long TimeToTime1980µs(this DateTime t)
        {
            return (t.Ticks - Time1980.Ticks) / 10;
        }

        /// <summary>
        /// The inverse of TimeToTime1980µs; the result has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime Time1980µsToTime(this long t)
        {
            return new DateTime(Time1980.Ticks + t * 10);
        }
    }
}
