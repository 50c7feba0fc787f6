using Kitty.DataModel;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A kitten that brings a reward now and then: its timed reward model says when the reward is ready (the kitten
	/// then shows it is ready to collect). Tapping it while ready gives the reward's loot, flying it to the HUD.
	/// </summary>
	public class HarvestableKitten : Kitten
	{
		public const string TRACKING_CATEGORY = "Kitten";
		public const string TRACKING_ACTION = "Harvest";

		private TimedRewardModel timedReward;

		public HarvestableKittenModel HarvestableModel
		{
			get { return kittenModel as HarvestableKittenModel; }
		}

		public bool IsRewardReady
		{
			get { return TimedReward != null && TimedReward.IsRewardReady; }
		}

		private TimedRewardModel TimedReward
		{
			get
			{
				if (timedReward == null && HarvestableModel != null && string.IsNullOrEmpty(HarvestableModel.TimedRewardId))
				{
					// A new kitten: its bonus def names the timed reward it brings; the first one is on its way.
					KittenBonusDef bonusDef = CharacterDef != null ? BonusDef : null;
					TimedRewardModel created = bonusDef != null && !string.IsNullOrEmpty(bonusDef.TimedRewardId)
						? TimedRewardsManager.CreateModel(bonusDef.TimedRewardId, false)
						: null;
					if (created != null)
					{
						HarvestableModel.TimedRewardId = created.Id;
					}
				}

				if (timedReward == null && HarvestableModel != null && !string.IsNullOrEmpty(HarvestableModel.TimedRewardId))
				{
					timedReward = TimedRewardsManager.GetModel(HarvestableModel.TimedRewardId);
					if (timedReward != null)
					{
						timedReward.RewardReady += OnRewardReady;
					}
				}

				return timedReward;
			}
		}

		protected override void OnCharacterLoaded(Core.AssetManager.AssetLoadProxy assetLoadProxy)
		{
			base.OnCharacterLoaded(assetLoadProxy);

			if (IsRewardReady)
			{
				SetAnimatorTriggerParameter(ANIM_TRIGGER_READY_TO_COLLECT);
			}
		}

		public override void Dispose()
		{
			if (timedReward != null)
			{
				timedReward.RewardReady -= OnRewardReady;
				timedReward = null;
			}

			base.Dispose();
		}

		public override BaseManageKittenGameAction GetClickedGameAction()
		{
			return new ManageHarvestableKittenClickedAction(this);
		}

		/// <summary>
		/// Gives the ready reward's loot, flying each item from the kitten to the HUD, and restarts the reward's wait.
		/// </summary>
		public void CollectReward()
		{
			TimedRewardModel reward = TimedReward;
			if (reward == null || !reward.IsRewardReady)
			{
				return;
			}

			LootContainerModel loot = reward.GenerateReward();
			Vector3 start = DooberManager.WorldSpaceToUISpace(transform.position);
			if (loot != null)
			{
				foreach (LootModel item in loot)
				{
					IDeltaContext context = LootManager.ClaimLoot(item, TRACKING_CATEGORY, TRACKING_ACTION, CharacterDef != null ? CharacterDef.Id : string.Empty);
					LootManager.CreateTweeningLootDoober(context, item.ItemId, item.Count, DooberManager.RandomizeUIStartPoint(start));
				}
			}

			reward.RewardsCollected();
		}

		private void OnRewardReady(TimedRewardModel reward)
		{
			SetAnimatorTriggerParameter(ANIM_TRIGGER_READY_TO_COLLECT);
		}
	}
}
