using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.Popup;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped prize wheel: when it can spin and the player has the premium currency for the spin, it spins and its
	/// prize flies to the HUD. When every slice has been won, the player is asked ("spinnerreset" popup) whether to
	/// start the wheel afresh for its reset premium cost. Otherwise a floating text says why not. The action ends when
	/// the wheel has stopped or the question is answered.
	/// </summary>
	public class ManageSpinnerBuildingAction : ManageBuildingAction
	{
		public const string TRACKING_CATEGORY = "Spinner";
		public const string TRACKING_ACTION = "Spin";
		public const string RESET_POPUP_ID = "spinnerreset";

		public ManageSpinnerBuildingAction()
		{
		}

		public SpinnerBuilding Building
		{
			get { return building as SpinnerBuilding; }
		}

		public override void OnEnter()
		{
			base.OnEnter();

			SpinnerBuilding spinner = Building;
			if (spinner != null)
			{
				spinner.TryReset();
			}

			if (spinner != null && spinner.CanResetForPremium)
			{
				handlesInput = false;
				OfferReset(spinner);
				return;
			}

			if (spinner == null || !spinner.CanSpin)
			{
				ShowUnavailable();
				Complete();
				return;
			}

			if (!UIUtil.PremiumCurrencyAvailable(spinner.NextSpinCost))
			{
				Complete();
				return;
			}

			handlesInput = false;
			if (!spinner.Spin(OnSpinComplete))
			{
				Complete();
			}
		}

		private void OnSpinComplete(LootContainerModel loot)
		{
			Vector3 start = DooberManager.WorldSpaceToUISpace(placeableTransform.position);
			if (loot != null)
			{
				foreach (LootModel item in loot)
				{
					IDeltaContext context = LootManager.ClaimLoot(item, TRACKING_CATEGORY, TRACKING_ACTION, building.Id);
					LootManager.CreateTweeningLootDoober(context, item.ItemId, item.Count, DooberManager.RandomizeUIStartPoint(start));
				}
			}

			Complete();
		}

		private void OfferReset(SpinnerBuilding spinner)
		{
			int cost = spinner.ResetPremiumCost;
			PopupManager.Queue.Push(RESET_POPUP_ID,
				popup =>
				{
					if (UIUtil.PremiumCurrencyAvailable(cost))
					{
						spinner.ResetForPremium();
					}
					Complete();
				},
				popup => Complete(),
				new PropertyContainer(
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("spinner-reset-title"),
					"bodyText", LocalizationUtils.Get("spinner-reset-body", new Dictionary<string, string> { { "{COST}", cost.ToString() } }),
					"button1Text", LocalizationUtils.Get("cta-yes"),
					"button1Style", GenericPopup.ButtonStyle.Positive,
					"button2Text", LocalizationUtils.Get("cta-no"),
					"button2Style", GenericPopup.ButtonStyle.Neutral,
					"closeOnVeilClick", false,
					"closeButtonCallback", (System.Action)Complete));
		}

		private void ShowUnavailable()
		{
			if (building == null)
			{
				return;
			}

			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(new InvalidActionParams
			{
				Type = InvalidActionType.TemporarilyUnavailable,
				WorldAnchor = building.transform.position,
				FloatingText = LocalizationUtils.Get("coming-soon")
			});
		}
	}
}
