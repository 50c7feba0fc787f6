using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped prize wheel: when it can spin and the player has the premium currency for the spin, it spins and its
	/// prize flies to the HUD; otherwise a floating text says why not. The action ends when the wheel has stopped.
	/// </summary>
	public class ManageSpinnerBuildingAction : ManageBuildingAction
	{
		public const string TRACKING_CATEGORY = "Spinner";
		public const string TRACKING_ACTION = "Spin";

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
