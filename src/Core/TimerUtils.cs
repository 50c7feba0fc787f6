using Core.Profiling;

namespace Core
{
	/// <summary>
	/// Named time marks for profiling the start-up; they go into the session profile (SessionProfiler).
	/// </summary>
	public static class TimerUtils
	{
		public static void Record(string name)
		{
			SessionProfiler.RecordSample("Timer: " + name);
		}
	}
}
