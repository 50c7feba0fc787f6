using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Durations written as in the game's config: numbers each followed by a unit, largest first, e.g. "1d2h3m4s",
	/// "40w", "30s", "90m" (w weeks, d days, h hours, m minutes, s seconds; case and spaces are ignored; a bare
	/// number is seconds).
	/// An empty or missing text is zero; unless allowEmpty is set it is also logged as an error, as is a text that
	/// cannot be read (which is zero too).
	/// </summary>
	public static class TimeUtils
	{
		public static TimeSpan FormattedTimeToTimeSpan(string formattedTime, bool allowEmpty = false)
		{
			if (string.IsNullOrEmpty(formattedTime))
			{
				if (!allowEmpty)
				{
					Debug.LogError("TimeUtils - the formatted time is empty.");
				}
				return TimeSpan.Zero;
			}
			TimeSpan result;
			if (!TryParse(formattedTime, out result))
			{
				Debug.LogError(string.Format("TimeUtils - '{0}' is not a formatted time such as \"1d2h3m4s\".", formattedTime));
				return TimeSpan.Zero;
			}
			return result;
		}

		/// <summary>
		/// Whole seconds (the fraction is dropped).
		/// </summary>
		public static int FormattedTimeToSeconds(string formattedTime, bool allowEmpty = false)
		{
			return (int)FormattedTimeToTimeSpan(formattedTime, allowEmpty).TotalSeconds;
		}

		public static long FormattedTimeToMilliseconds(string formattedTime, bool allowEmpty = false)
		{
			return (long)FormattedTimeToTimeSpan(formattedTime, allowEmpty).TotalMilliseconds;
		}

		/// <summary>
		/// The text for a duration, in days, hours, minutes and seconds, leaving out the zero parts ("1d3m", "0s").
		/// A negative duration gets a leading '-'; fractions of a second are dropped.
		/// </summary>
		public static string TimeSpanToFormattedTime(TimeSpan time)
		{
			StringBuilder text = new StringBuilder();
			if (time < TimeSpan.Zero)
			{
				text.Append('-');
				time = time.Negate();
			}
			long days = (long)time.TotalDays;
			Append(text, days, 'd');
			Append(text, time.Hours, 'h');
			Append(text, time.Minutes, 'm');
			Append(text, time.Seconds, 's');
			if (text.Length == 0 || text.ToString() == "-")
			{
				return "0s";
			}
			return text.ToString();
		}

		private static void Append(StringBuilder text, long amount, char unit)
		{
			if (amount != 0)
			{
				text.Append(amount.ToString(CultureInfo.InvariantCulture)).Append(unit);
			}
		}

		private static bool TryParse(string formattedTime, out TimeSpan result)
		{
			result = TimeSpan.Zero;
			string text = formattedTime.Replace(" ", string.Empty).ToLowerInvariant();
			bool negative = text.StartsWith("-", StringComparison.Ordinal);
			if (negative)
			{
				text = text.Substring(1);
			}
			if (text.Length == 0)
			{
				return false;
			}
			double seconds = 0;
			int pos = 0;
			while (pos < text.Length)
			{
				int start = pos;
				while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
				{
					pos++;
				}
				double amount;
				if (pos == start || !double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
				{
					return false;
				}
				if (pos == text.Length)
				{
					if (start != 0)
					{
						// A number without a unit is only allowed on its own.
						return false;
					}
					seconds = amount;
					break;
				}
				switch (text[pos])
				{
					case 'w': seconds += amount * 7 * 24 * 3600; break;
					case 'd': seconds += amount * 24 * 3600; break;
					case 'h': seconds += amount * 3600; break;
					case 'm': seconds += amount * 60; break;
					case 's': seconds += amount; break;
					default: return false;
				}
				pos++;
			}
			result = TimeSpan.FromSeconds(negative ? -seconds : seconds);
			return true;
		}
	}
}
