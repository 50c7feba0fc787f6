using System;
using Core;
using Core.AsyncTasks;

namespace Kitty.ServerTime
{
	/// <summary>
	/// Finds the offset of the server's clock from the device's. With no server (offline mode) the device's clock is
	/// the game's clock, so the offset in use stands.
	/// </summary>
	public class GetServerTimeTask : AsyncTask
	{
		public GetServerTimeTask(TimeSpan currentOffset)
		{
			OffsetFromDeviceTime = currentOffset;
		}

		public TimeSpan OffsetFromDeviceTime { get; private set; }

		public override void StartTask()
		{
			DelayedCallController.WaitForNextFrame(Complete);
		}

		public override void StopTask()
		{
			base.StopTask();
			DelayedCallController.CancelCall(Complete);
		}
	}
}
