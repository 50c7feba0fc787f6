using System.Collections.Generic;
using System.Diagnostics;

namespace Core.Profiling
{
	/// <summary>
	/// Records timed samples of a session's start-up, so that a start that failed before can be looked into.
	/// </summary>
	public static class SessionProfiler
	{
		private static readonly List<string> samples = new List<string>();
		private static readonly Stopwatch clock = new Stopwatch();

		public static bool Enabled { get; set; }

		/// <summary>
		/// Adds the calling file and line to each sample.
		/// </summary>
		public static bool GetFileTrackingInfo { get; set; }

		public static bool ConsoleLogEnabled { get; set; }

		/// <summary>
		/// Adds the calling method to each sample.
		/// </summary>
		public static bool TraceEnabled { get; set; }

		public static void Start()
		{
			samples.Clear();
			clock.Restart();
		}

		public static void End()
		{
			if (Enabled)
			{
				RecordSample("Session profile end");
			}
			clock.Stop();
			Enabled = false;
		}

		public static void RecordSample(string message = "")
		{
			if (!Enabled)
			{
				return;
			}
			string sample = string.Format("{0:0.000}s {1}", clock.Elapsed.TotalSeconds, message);
			if (GetFileTrackingInfo || TraceEnabled)
			{
				StackFrame frame = new StackFrame(1, GetFileTrackingInfo);
				if (TraceEnabled && frame.GetMethod() != null)
				{
					sample += " at " + frame.GetMethod().DeclaringType + "." + frame.GetMethod().Name;
				}
				if (GetFileTrackingInfo && frame.GetFileName() != null)
				{
					sample += string.Format(" ({0}:{1})", frame.GetFileName(), frame.GetFileLineNumber());
				}
			}
			samples.Add(sample);
			if (ConsoleLogEnabled)
			{
				UnityEngine.Debug.Log("[SessionProfiler] " + sample);
			}
		}

		/// <summary>
		/// Reports the last samples of the session.
		/// </summary>
		public static void ReportTail(int count)
		{
			int start = System.Math.Max(0, samples.Count - count);
			UnityEngine.Debug.LogWarning("[SessionProfiler] last " + (samples.Count - start) + " samples:\n" + string.Join("\n", samples.GetRange(start, samples.Count - start)));
		}
	}
}
