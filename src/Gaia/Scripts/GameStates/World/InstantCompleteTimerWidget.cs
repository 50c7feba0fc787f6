using System;
using TMPro;
using UnityEngine;
using Kitty.Utils;
using Kitty.Managers;
using Kitty.Timing;
using System.Collections.Generic;
using Kitty.UI;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Shows the countdown, progress bar and rush cost for one timer, refreshed every LateUpdate
	/// while a timer is set.
	/// </summary>
	public class InstantCompleteTimerWidget : BaseMenu
	{
		public const string ASSET_ID = "InstantCompleteTimerWidget";

		//cached reference to the timer
		private ITimer timer = null;

		//timer callback, to be called either on completion or if timer is aborted manually
		private Action instantCompleteCallback = null;
		private Action abortCallback = null;

		#region Private Variables
		[Tooltip("Label describing what the completion timer is for")]
		[Header("UI Variables")]
		[SerializeField] private TextMeshPro itemLabel = null;

		[Tooltip("Label for the timer")]
		[SerializeField] private TextMeshPro timerLabel = null;
		[Tooltip("Timer progress bar")]
		[SerializeField] private UIProgressBar timerProgressBar = null;
		[Tooltip("Label for rushing the task.")]
		[SerializeField]private TextMeshPro rushCostLabel = null;

		//private variables
		private int totalTimeToCompletion = 0;
		private string costIconAssetId = null;
		private string rushCategory = null;
		#endregion

		#region Interface Methods

		/// <summary>
		/// Initialize the menu.
		/// </summary>
		public void Init()
		{
            // Starts hidden; EnableMenu activates the object again.
            this.gameObject.SetActive(false);
		}
		public override void Dispose()
		{
			return;
		}

		/// <summary>
		/// Reactivates the menu.
		/// </summary>
		/// <param name="totalTimeToCompletion">Total time to completion.</param>
		/// <param name="timer">Timer.</param>
		/// <param name="instantCompleteCallback">Instant complete callback.</param>
		public void EnableMenu(int totalTimeToCompletion, ITimer timer, string itemLabelText, string costIconAssetId, string rushCategory, Action instantCompleteCallback, Action abortCallback)
		{
			this.totalTimeToCompletion = totalTimeToCompletion;
			this.timer = timer;
			// A null timer is accepted: nothing is subscribed and UpdateTimer leaves the labels
			// untouched.
			if (timer != null)
			{
				// If the timer is destroyed while shown, OnTimerDestroyed runs abortCallback;
				// DisableMenu removes this handler.
				timer.Destroyed += OnTimerDestroyed;
			}
			this.costIconAssetId = costIconAssetId;
			this.rushCategory = rushCategory;
			this.instantCompleteCallback = instantCompleteCallback;
			this.abortCallback = abortCallback;

			itemLabel.text = itemLabelText;
			rushCostLabel.text = string.Empty;

			//update timer display
			UpdateTimer();

			//currently this menu's game object is disabled. Re-enable it
			this.gameObject.SetActive(true);

			//show the submenu
			Show();
		}

		/// <summary>
		/// Disables the menu
		/// </summary>
		public void DisableMenu()
		{
			if (timer != null)
			{
				timer.Destroyed -= OnTimerDestroyed;
			}
			// With the timer cleared, UpdateTimer stops changing the labels.
			timer = null;
			instantCompleteCallback = null;
			Hide(false);
		}

		/// <summary>
		/// Late update.
		/// </summary>
		private void LateUpdate()
		{
			UpdateTimer();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Called when ITimer timer goes out of scope and is destroyed
		/// </summary>
		/// <param name="timer">Timer.</param>
		private void OnTimerDestroyed(ITimer timer)
		{
			// Only the timer currently shown triggers the abort; events from any other timer are
			// ignored.
			if (this.timer == timer)
			{
				if (timer != null)
				{
					timer.Destroyed -= OnTimerDestroyed;
				}
				if (abortCallback != null)
				{
					abortCallback();
				}
			}
		}

		/// <summary>
		/// Updates the timer.
		/// </summary>
		private void UpdateTimer()
		{
			if (timer != null)
			{
				// Without a timer label the progress bar and rush cost are not updated either.
				if (this.timerLabel != null)
				{
					TimeSpan timeSpan = TimeSpan.FromMilliseconds(timer.TimeRemaining);
					// An overdue timer shows zero, a full bar and the cost of zero seconds.
					if (timeSpan < TimeSpan.Zero)
					{
						timeSpan = TimeSpan.Zero;
					}
					double time = timeSpan.TotalSeconds;

					this.timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeSpan, null);

					// Remaining seconds over total, so the total must be in seconds: total 60, 15
					// s left gives 1 - 15/60 = 0.75. A zero total shows a full bar instead of
					// dividing by zero.
					timerProgressBar.value = totalTimeToCompletion != 0 ? (1.0f - (float)time/(float)totalTimeToCompletion) : 1.0f;

					//update rush cost
					int rushCost = EconomyManager.GetRushCost(rushCategory, (long)time);
					if (rushCost == 0)
					{
						rushCostLabel.text = LocalizationUtils.Get("free");
					}
					else
					{
						rushCostLabel.text = LocalizationUtils.Get("value_icon", new Dictionary<string, string>()
							{
								{"{ICON}", costIconAssetId},
								{"{VALUE}", rushCost.ToString()}
							});
					}
				}
			}
		}

		/// <summary>
		/// Called when the complete instantly button is clicked.
		/// </summary>
		public void OnInstantCompleteButtonClicked()
		{
			if (instantCompleteCallback != null)
			{
				instantCompleteCallback();
			}
		}
		#endregion

		#region Properties
		public string ItemLabel { get { return itemLabel.text; } set { itemLabel.text = value; } }
		#endregion
	}
}
