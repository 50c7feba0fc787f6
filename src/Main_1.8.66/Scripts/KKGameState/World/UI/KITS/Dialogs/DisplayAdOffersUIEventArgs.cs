/*
 * Carries the ad contexts to display and the callback the offers UI invokes when done; both are
 * set once at construction.
 */
using System;
using System.Collections.Generic;
using Kitty.Ads;

namespace Kitty.GameStates.WorldViewer.Events
{
	public class DisplayAdOffersUIEventArgs : EventArgs
	{
		public DisplayAdOffersUIEventArgs(ICollection<AdContext> contexts, Action onComplete)
		{
			Contexts = contexts;
			OnComplete = onComplete;
		}

		public ICollection<AdContext> Contexts { get; private set; }
		public Action OnComplete { get; private set; }
	}
}
