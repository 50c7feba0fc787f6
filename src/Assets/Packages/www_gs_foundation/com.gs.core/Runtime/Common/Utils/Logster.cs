using System;
using StackTrace = System.Diagnostics.StackTrace;
using UnityEngine;

namespace Core
{
	/* Simple wrapper for Debug.Log
	 * Allows us to disable all logging in release, exist in testing, etc.
	 */
	public static class Logster
	{
		/// <summary>
		/// Write the provided log out to the debug console.
		/// </summary>
		/// <param name="log">The string to output.</param>
		public static void Log(string log)
		{
			// Logs only when the global switch is on and the build is a debug build, so release
			// builds write nothing.
			if (LoggingEnabled && Debug.isDebugBuild)
			{
				Debug.Log(log);
			}
		}

		/// <summary>
		/// Write the provided log out to the debug console. Category is written
		/// with the log.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="log">The string to output.</param>
		public static void Log(string category, string log)
		{
			if (LoggingEnabled && Debug.isDebugBuild && LoggerConfig.CanLog(category))
			{
				Debug.Log(FormatLog(category, log));
			}
		}

    /// <summary>
    /// Write the provided log out to the debug console.
    /// </summary>
    /// <param name="log">The string to output.</param>
    public static void LogWarning(string log)
    {
      if (LoggingEnabled && Debug.isDebugBuild)
      {
        Debug.LogWarning(log);
      }
    }

    /// <summary>
    /// Write the provided log out to the debug console. Category is written
    /// with the log.
    /// </summary>
    /// <param name="category">Category.</param>
    /// <param name="log">The string to output.</param>
    public static void LogWarning(string category, string log)
    {
      if (LoggingEnabled && LoggerConfig.CanLogWarning(category))
      {
        Debug.LogWarning(FormatLog(category, log));
      }
    }

		/// <summary>
		/// Write the provided log as an error to the debug console.
		/// </summary>
		/// <param name="log">The string to output.</param>
		public static void LogError(string log)
		{
			// Errors ignore both LoggingEnabled and the debug-build check. Frame 1 is the method
			// that called LogError.
			StackTrace trace = new System.Diagnostics.StackTrace ();
			if (trace.FrameCount > 1) {
				log += " (Method : " + trace.GetFrame (1).GetMethod ().Name +
				", Class: " + trace.GetFrame (1).GetMethod ().DeclaringType.Name +
				", Line: " + trace.GetFrame (1).GetFileLineNumber () + ")";
			}
			Debug.LogError(log);
		}

		/// <summary>
		/// Write the provided log out to the debug console. Category is written with
		/// the log.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="log">The string to output.</param>
		public static void LogError(string category, string log)
		{
			// Only LoggerConfig gates errors here. LoggingEnabled has no effect.
			if (LoggerConfig.CanLogErrors())
			{
				string formattedLog = FormatLog(category, log);
				StackTrace trace = new System.Diagnostics.StackTrace ();
				if (trace.FrameCount > 1) {
					formattedLog += " (Method : " + trace.GetFrame (1).GetMethod ().Name +
					", Class: " + trace.GetFrame (1).GetMethod ().DeclaringType.Name +
					", Line: " + trace.GetFrame (1).GetFileLineNumber () + ")";
				}
				Debug.LogError(formattedLog);
			}
		}

		/// <summary>
		/// Write an exception to the debug console. Unity will auto attach
		/// stack trace and other info.
		/// </summary>
		/// <param name="exception">Exception to be logged.</param>
		public static void LogException(Exception exception)
		{
			if (LoggerConfig.CanLogExceptions())
			{
				Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Formats the log.
		/// </summary>
		/// <returns>The log.</returns>
		/// <param name="log">Log.</param>
		private static string FormatLog(string category, string log)
		{
			// Seconds since anchor, which is set when the class initializes. "N3" gives three
			// decimals with culture group separators: category "Net" at 1234.5 s gives
			// "[Net,1,234.500s] : " in an en-US culture.
			float elapsedTimeInSecs = (float)(DateTime.Now - anchor).TotalSeconds;

			return "[" + category + "," + elapsedTimeInSecs.ToString ("N3") + "s] : " + log;
		}

		// Legacy methods

		public static DateTime anchor = DateTime.Now;
		public static bool LoggingEnabled = true;

    /// <summary>
    /// Only reports whether the object is non-null. Unlike DebugUtils.CheckNull, it writes no log.
    /// </summary>
    public static bool CheckNull(System.Object checkObject, string category, string failureMessage)
    {
      return checkObject != null;
    }

  }
}
