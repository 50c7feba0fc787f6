/*
 * Fills and positions a rush tooltip for one farm plot. EnableMenu binds the plot, both callbacks
 * and an optional fixed cost, and activates the container. While a plot is bound, Update calls
 * Refresh every frame, recomputing the countdown and rush cost from the seconds left and keeping
 * the menu over the plot in UI space. DisableMenu clears the binding, which stops the per-frame
 * refresh.
 */
using System;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The tooltip over a growing farm plot: the crop, the time left and the premium cost of finishing it now (the cost
	/// given, or the rush cost of the time left). The rush button calls the rush callback, the close button the cancel one.
	/// </summary>
	public class FarmBuildingRushHarvestMenu : MonoBehaviour
	{
		[SerializeField] private GameObject container;
		[SerializeField] private TMPro.TextMeshPro cropNameLabel;
		[SerializeField] private TMPro.TextMeshPro timerLabel;
		[SerializeField] private TMPro.TextMeshPro rushCostLabel;
		[SerializeField] private UIButton rushButton;
		[SerializeField] private UIButton cancelButton;
		[SerializeField] private Transform rushConfirmAnchor;
		/// <summary>
		/// World-space offset from the plot's position at which the menu is overlaid.
		/// </summary>
		[SerializeField] private Vector3 offset = new Vector3(0f, 2f, 0f);

		private FarmPlot farmPlot;
		private Action onRushHarvestCallback;
		private Action onCancelHarvestCallback;
		/// <summary>
		/// A value of -1 means no fixed cost, so Refresh asks EconomyManager for the production
		/// rush cost of the time left.
		/// </summary>
		private int overrideCost = -1;

		public FarmPlot FarmPlot
		{
			get { return farmPlot; }
		}

		public bool IsEnabled
		{
			get { return farmPlot != null; }
		}

		public void Init()
		{
			if (rushButton != null)
			{
				EventDelegate.Set(rushButton.onClick, OnRushButtonClicked);
			}
			if (cancelButton != null)
			{
				EventDelegate.Set(cancelButton.onClick, OnCancelButtonClicked);
			}
			// Container falls back to this object, so with no container assigned the whole
			// component is deactivated, and Update stops with it.
			Container.SetActive(false);
		}

		public void Dispose()
		{
			DisableMenu();
		}

		public void EnableMenu(FarmPlot farmPlot, Action onRushHarvestCallback, Action onCancelHarvestCallback, int overrideCost = -1)
		{
			this.farmPlot = farmPlot;
			this.onRushHarvestCallback = onRushHarvestCallback;
			this.onCancelHarvestCallback = onCancelHarvestCallback;
			this.overrideCost = overrideCost;
			if (cropNameLabel != null)
			{
				cropNameLabel.text = LocalizationUtils.Get(ItemManager.GetItemDef(farmPlot.GoodId).DisplayNameId);
			}
			Container.SetActive(true);
			Refresh();
		}

		public void DisableMenu()
		{
			farmPlot = null;
			onRushHarvestCallback = null;
			onCancelHarvestCallback = null;
			Container.SetActive(false);
		}

		/// <summary>
		/// Prefers the dedicated anchor, then the rush button, then the menu itself.
		/// </summary>
		public Transform GetRushConfirmAnchor()
		{
			if (rushConfirmAnchor != null)
			{
				return rushConfirmAnchor;
			}
			return rushButton != null ? rushButton.transform : transform;
		}

		public void OnRushButtonClicked()
		{
			if (onRushHarvestCallback != null)
			{
				onRushHarvestCallback();
			}
		}

		public void OnCancelButtonClicked()
		{
			if (onCancelHarvestCallback != null)
			{
				onCancelHarvestCallback();
			}
		}

		private GameObject Container
		{
			get { return container != null ? container : gameObject; }
		}

		private long SecondsLeft
		{
			// Clamped at zero. Example: BuildTime 60 with ElapsedTime 75 gives 0, not -15.
			get { return farmPlot != null ? Math.Max(0L, farmPlot.Model.BuildTime - farmPlot.Model.ElapsedTime) : 0L; }
		}

		private void Update()
		{
			if (farmPlot != null)
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			if (timerLabel != null)
			{
				timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.FromSeconds(SecondsLeft));
			}
			if (rushCostLabel != null)
			{
				rushCostLabel.text = (overrideCost != -1 ? overrideCost : EconomyManager.GetRushCost("production", SecondsLeft)).ToString();
			}
			// Repositioning is skipped when either camera is missing; the labels still update.
			Camera worldCamera = CameraManager.ActiveCamera != null ? CameraManager.ActiveCamera.Camera : null;
			if (worldCamera != null && KittyUICamera.ActiveInstance != null)
			{
				transform.OverlayPosition(farmPlot.transform.position + offset, worldCamera, KittyUICamera.ActiveInstance);
			}
		}
	}
}
