/*
 * Converts between DateTime values and Unix timestamps in seconds or milliseconds, finds the next
 * given weekday, and formats a day-and-hour duration. Conversions to timestamps go through UTC and
 * the UnixEpoch property. The string overloads parse their input first and use zero when parsing
 * fails.
 */
using System;

namespace Core
{
	/// <summary>
	/// DateTime utility methods.
	/// </summary>
	public static class DateUtils
	{
		public static long GetTimestamp(bool utc = true)
		{
			DateTime now;
			DateTime epoch;
			switch (utc)
			{
				case (true):
					now = DateTime.UtcNow;
					epoch = UnixEpoch;
					break;
				default:
					now = DateTime.Now;
					// A local epoch makes the result count local wall-clock seconds, so it differs
					// from the UTC value by the zone offset.
					epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
					break;
			}
			TimeSpan span = (now - epoch);
			// The cast truncates toward zero, dropping fractional seconds.
			return (long)span.TotalSeconds;
		}

		public static long GetTimestampMS()
		{
			var span = DateTime.UtcNow - UnixEpoch;
			return (long)span.TotalMilliseconds;
		}

		public static DateTime NextDay(DateTime from, DayOfWeek dayOfWeek)
		{
			var daysUntil = (dayOfWeek - from.DayOfWeek);
			// The same weekday gives zero, which becomes 7, so the result is always later.
			// Example: asking for Monday from a Monday returns the following Monday.
			if (daysUntil <= 0)
			{
				daysUntil += 7;
			}
			var next = from.AddDays(daysUntil);
			return next;
		}

		public static DateTime UnixEpoch
		{
			get
			{
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			}
		}

		public static DateTime FromTimestamp(long timestamp)
		{
			return UnixEpoch.AddSeconds(timestamp);
		}

		public static DateTime FromTimestamp(string timestamp)
		{
			long time;
			// A failed parse leaves time at 0, so bad input yields the epoch itself.
			long.TryParse(timestamp, out time);
			return FromTimestamp(time);
		}

		public static DateTime FromTimestampMS(this long timestamp)
		{
			return UnixEpoch.AddMilliseconds(timestamp);
		}

		public static DateTime FromTimestampMS(string timestamp)
		{
			long time;
			long.TryParse(timestamp, out time);
			return FromTimestampMS(time);
		}

		public static long ToTimestamp(DateTime dt)
		{
			dt = dt.ToUniversalTime();
			var span = dt - UnixEpoch;
			return (long)span.TotalSeconds;
		}

		public static long ToTimestampMS(this DateTime dt)
		{
			dt = dt.ToUniversalTime();
			var span = dt - UnixEpoch;
			return (long)span.TotalMilliseconds;
		}

		public static string GetDuration(TimeSpan timeSpan)
		{
			int hours = timeSpan.Hours;
			int days = timeSpan.Days;

			// don't show zero
			if (hours == 0 && days == 0)
			{
				// Example: 0 days, 0 hours and 45 minutes shows as 1h. Minutes are otherwise
				// ignored, so 2 days, 3 hours and 59 minutes shows as 2d 3h.
				hours = 1;
			}

			string duration = (days < 1 ? string.Empty : days.ToString() + "d ") + (hours < 1 ? string.Empty : hours.ToString() + "h");

			return duration;
		}
	}
}
