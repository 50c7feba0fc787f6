/*
 * Models recurring sessions on a millisecond timeline. Each day is cut into SessionInterval slots,
 * and only the first SessionsPerDay slots hold a session, which lasts SessionDuration.
 * GetNextSessionTime returns the earliest moment at or after the given time that falls inside a
 * session.
 */
namespace Kitty.Orders.Prediction
{
    public class SessionInfo
    {
        private long dayLength = 1000L * 60 * 60 * 24;

        public long SessionInterval { get; set; }
        public long SessionDuration { get; set; }
        public long SessionsPerDay { get; set; }
        public long DayLength
        {
            get { return dayLength; }
            set { dayLength = value; }
        }

        public long GetNextSessionTime(long time)
        {
            long curSessionIndex = time/SessionInterval;
            long rawSessionsPerDay = dayLength/SessionInterval;

            long curSessionStart = GetSessionStartTime(curSessionIndex, rawSessionsPerDay);
            if (time < curSessionStart) return curSessionStart;

            if (time < curSessionStart + SessionDuration) return time;

            return GetSessionStartTime(curSessionIndex + 1, rawSessionsPerDay);
        }

        private long GetSessionStartTime(long sessionIndex, long rawSessionsPerDay)
        {
            long dayIndex = sessionIndex/rawSessionsPerDay;
            long dayRem = sessionIndex%rawSessionsPerDay;
            // With a 4-hour interval and 3 sessions per day, slot 3 (12:00) maps to the next day's
            // midnight.
            return dayRem < SessionsPerDay ? dayIndex*DayLength + dayRem*SessionInterval : (dayIndex + 1)*DayLength;
        }
    }
}
