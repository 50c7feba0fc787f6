/*
 * Event data naming the ad type whose availability changed.
 */
using System;

namespace Kitty.Ads
{
	public class AdAvailabilityChangedEventArgs : EventArgs
	{
		public AdAvailabilityChangedEventArgs(AdType type)
		{
			Type = type;
		}

		public AdType Type { get; private set; }
	}
}
