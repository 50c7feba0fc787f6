/*
 * Polls the ad manager for offerwall credits on a repeating delayed call between Start and Stop.
 */
using Core;

namespace Kitty.Ads
{
	/// <summary>Asks the ad manager for new offerwall credits every interval (seconds of game time) while started.</summary>
	public class OfferwallPoller
	{
		private readonly IAdManager adManager;
		private readonly float intervalSeconds;
		private bool started;

		public OfferwallPoller(IAdManager adManager, float intervalSeconds)
		{
			this.adManager = adManager;
			this.intervalSeconds = intervalSeconds;
		}

		public void Start(bool immediateFirstPoll = false)
		{
			// A second Start while running does nothing, so no second repeating call is scheduled.
			if (started)
			{
				return;
			}
			started = true;
			if (immediateFirstPoll)
			{
				Poll();
			}
			DelayedCallController.DelayCall(intervalSeconds, Poll, true);
		}

		public void Stop()
		{
			if (!started)
			{
				return;
			}
			started = false;
			// Cancels by the same Poll delegate that Start scheduled.
			DelayedCallController.CancelCall(Poll);
		}

		private void Poll()
		{
			if (adManager != null)
			{
				adManager.PollForOfferRewards();
			}
		}
	}
}
