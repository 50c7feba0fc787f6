using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;

namespace Kitty.Managers
{
	/// <summary>
	/// Grants the rewards of each new player level: when the player's XP crosses into a new level, the level's loot
	/// (the loot table "levelrewards.LEVEL" of the config names) goes into the inventory, and LevelUpRewardsClaimed is
	/// raised with the level up popup's properties ("popupId", "level", "claimedRewards"), which the world shows.
	/// It follows the player's XP while anyone listens to LevelUpRewardsClaimed.
	/// </summary>
	public static class AccountLevelRewardsManager
	{
		public const string CONFIG_PATH = "levelrewards";
		public const string POPUP_ID = "levelup";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.AccountLevelRewardsManager");

		private static Action<PropertyContainer> levelUpRewardsClaimed;
		private static PlayerModel listenedModel;

		public static event Action<PropertyContainer> LevelUpRewardsClaimed
		{
			add
			{
				levelUpRewardsClaimed += value;
				Listen();
			}
			remove
			{
				levelUpRewardsClaimed -= value;
				if (levelUpRewardsClaimed == null && listenedModel != null)
				{
					listenedModel.XpChangedEvent -= OnXpChanged;
					listenedModel = null;
				}
			}
		}

		/// <summary>Grants the rewards of a level and announces them; the claimed loot is returned.</summary>
		public static ICollection<ClaimedLootModel> ClaimLevelRewards(int level)
		{
			List<ClaimedLootModel> claimed = new List<ClaimedLootModel>();
			string lootTableId = gs.data.Data.Opt<string>(KittyDataManager.Config, CONFIG_PATH + "." + level, null);
			if (!string.IsNullOrEmpty(lootTableId))
			{
				foreach (LootModel loot in LootManager.GetLoot(lootTableId))
				{
					claimed.Add(new ClaimedLootModel(loot, LootManager.ClaimLoot(loot, "Level up", "Collect", level.ToString())));
				}
			}
			logger.Info("Level {0} reached: {1} rewards", level, claimed.Count);

			Action<PropertyContainer> handler = levelUpRewardsClaimed;
			if (handler != null)
			{
				handler(new PropertyContainer(
					"popupId", POPUP_ID,
					"level", (long)level,
					"claimedRewards", (ICollection<ClaimedLootModel>)claimed));
			}
			return claimed;
		}

		private static void Listen()
		{
			if (listenedModel != null || !PlayerModel.HasInstance)
			{
				return;
			}
			listenedModel = PlayerModel.Instance;
			listenedModel.XpChangedEvent += OnXpChanged;
		}

		private static void OnXpChanged(XpDeltaContext context)
		{
			if (context.DeltaLevel <= 0)
			{
				return;
			}
			for (int level = context.OldLevelCurve.Level + 1; level <= context.NewLevelCurve.Level; level++)
			{
				ClaimLevelRewards(level);
			}
		}
	}
}
