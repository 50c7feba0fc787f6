using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Which log messages Logster writes: every category logs until it is muted; errors and exceptions log unless
	/// they are switched off as a whole.
	/// </summary>
	public static class LoggerConfig
	{
		private static readonly HashSet<string> mutedCategories = new HashSet<string>();

		public static bool ErrorsEnabled = true;
		public static bool ExceptionsEnabled = true;

		public static bool CanLog(string category)
		{
			return category == null || !mutedCategories.Contains(category);
		}

		public static bool CanLogWarning(string category)
		{
			return CanLog(category);
		}

		public static bool CanLogErrors()
		{
			return ErrorsEnabled;
		}

		public static bool CanLogExceptions()
		{
			return ExceptionsEnabled;
		}

		/// <summary>
		/// Mutes a category's plain messages and warnings, or lets them through again.
		/// </summary>
		public static void SetMuted(string category, bool muted)
		{
			if (muted)
			{
				mutedCategories.Add(category);
			}
			else
			{
				mutedCategories.Remove(category);
			}
		}
	}
}
