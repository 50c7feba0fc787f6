using System;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The HUD's soft currency (coins) balance and how full the coin capacity is (label and bar). A change is queued
	/// with EnqueueDelta and shown when its context is applied (when the doobers bringing it land); SetValues shows a
	/// balance and capacity at once. Doobers of soft currency fly here.
	/// </summary>
	public class SoftCurrencyWidget : MonoBehaviour, IDooberReceiver
	{
		private const string HIT_REACT_ANIM = "HUDHitReact";

		[SerializeField] private TMPro.TextMeshPro balanceLabel;
		[SerializeField] private UIProgressBar capacityBar;
		[SerializeField] private Transform dooberDestination;
		[SerializeField] private Animation hitReactAnimation;

		private long displayedBalance;
		private long capacity;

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

		public void SetValues(uint balance, uint capacity)
		{
			displayedBalance = balance;
			this.capacity = capacity;
			Refresh();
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

		private void Refresh()
		{
			if (balanceLabel != null)
			{
				balanceLabel.text = displayedBalance.ToString();
			}
			if (capacityBar != null)
			{
				capacityBar.value = capacity > 0 ? Mathf.Clamp01((float)displayedBalance / capacity) : 0f;
			}
		}
	}
}
