using System;

namespace gs.util
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Milliseconds since 1970-01-01 UTC (a local time is converted to UTC first).</summary>
        public static long EpochMilliseconds(this DateTime time)
        {
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            return (long)(utc - Epoch).TotalMilliseconds;
        }
    }
}
