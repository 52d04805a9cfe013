/*
 * Places a time of day as ticks on the first day of DateTime's range. Its Kind is Unspecified,
 * which ToUniversalTime treats as local, so the local offset is removed. MinutesToUtcTime does the
 * same for minutes after midnight.
 */
using System;

namespace garderen.Helpers
{
    public static class DateHelper
    {
        public static TimeSpan LocalTimeToUtcTime(this TimeSpan localTime)
        {
            var date = new DateTime(localTime.Ticks);
            return new TimeSpan(date.ToUniversalTime().Ticks);
        }

        public static TimeSpan MinutesToUtcTime(int minutes)
        {
            return LocalTimeToUtcTime(TimeSpan.FromMinutes(minutes));
        }
    }
}
