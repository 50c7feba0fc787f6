using System;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// A currency balance on the HUD. A change is queued with EnqueueDelta and shown when its context is applied
	/// (when the doobers bringing it land). Doobers of the currency fly here.
	/// </summary>
	public abstract class CurrencyWidget : MonoBehaviour, IDooberReceiver
	{
		private const string HIT_REACT_ANIM = "HUDHitReact";

		[SerializeField] private TMPro.TextMeshPro balanceLabel;
		[SerializeField] private Transform dooberDestination;
		[SerializeField] private Animation hitReactAnimation;

		protected long displayedBalance;

		public Transform DooberDestination
		{
			get { return dooberDestination != null ? dooberDestination : transform; }
		}

		public long DisplayedBalance
		{
			get { return displayedBalance; }
		}

		public void Init()
		{
		}

		public void Dispose()
		{
		}

		public void EnqueueDelta(CurrencyDeltaContext context)
		{
			EventHandler onApplied = null;
			onApplied = (sender, e) =>
			{
				context.Applied -= onApplied;
				if (this != null)
				{
					displayedBalance = Math.Max(0, displayedBalance + context.DeltaValue);
					Refresh();
				}
			};
			context.Applied += onApplied;
		}

		public void PrepareToReceiveDoober()
		{
		}

		public void PlayHitReact()
		{
			if (hitReactAnimation != null && hitReactAnimation.GetClip(HIT_REACT_ANIM) != null)
			{
				hitReactAnimation.Play(HIT_REACT_ANIM);
			}
		}

		protected virtual void Refresh()
		{
			if (balanceLabel != null)
			{
				balanceLabel.text = displayedBalance.ToString();
			}
		}
	}
}
