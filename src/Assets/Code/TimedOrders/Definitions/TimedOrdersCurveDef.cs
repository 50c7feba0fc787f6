/*
 * Groups timed-order level entries by level and answers which order sets apply to a player level.
 * CacheGSData walks the LevelEntryDefs held by TimedOrdersManager.Instance and wraps each in a
 * TimedOrdersOrderSetEntry, which copies the reward values and builds item entries keyed by index
 * into the shared ItemIds array. It also records the lowest level seen. GetOrderSetEntries returns
 * the list for an exact level, or else the list for that lowest level. The manager's defs must be
 * loaded before construction; if they are null, an error is logged and the map stays empty.
 */
using gs;
using gs.log;
using gs.data;
using Core;
using System.Collections.Generic;
using System;
using System.Linq;
using Kitty.Managers;

namespace Kitty.DataModel
{
	public class TimedOrdersCurveDef : BaseDefinition
	{
		public class TimedOrdersOrderSetEntry
		{
			public readonly int MinCoinReward;
			public readonly int MaxCoinReward;
			public readonly int MinXPReward;
			public readonly int MaxXPReward;
			public readonly string RewardId;
			public readonly int RewardCount;
			public readonly string HelpRewardId;
			public readonly int HelpRewardCount;

			public const string MIN_COIN_REWARD_KEY = "fillcoinminreward";
			public const string MAX_COIN_REWARD_KEY = "fillcoinmaxreward";
			public const string MIN_XP_REWARD_KEY = "fillxpminreward";
			public const string MAX_XP_REWARD_KEY = "fillxpmaxreward";
			public const string REWARD_ID_KEY = "completereward";
			public const string REWARD_COUNT_KEY = "completerewardcount";
			public const string HELP_REWARD_ID_KEY = "helpreward";
			public const string HELP_REWARD_COUNT_KEY = "helprewardcount";

			public const string MIN_ITEM_PREFIX_KEY = "minitem";
			public const string MAX_ITEM_PREFIX_KEY = "maxitem";
			public const string ITEM_PREFIX_KEY = "item";
			public const string ITEM_WEIGHT_PREFIX_KEY = "itemweight";

			public class ItemEntry
			{
				public readonly int Index;
				public readonly int Weight;
				public readonly int MinItems;
				public readonly int MaxItems;
				public readonly string ItemId;

				public ItemEntry(int index, int weight, int minItems, int maxItems, string itemId)
				{
					Index = index;
					ItemId = itemId;
					Weight = weight;
					MinItems = minItems;
					MaxItems = maxItems;
				}

				/// <summary>
				/// Looks up index in three pairs of parallel arrays: MinItemIndices[i] goes with
				/// MinItems[i], and likewise for the max and weight pairs, taking the first match
				/// in each. Values not found default to 1, and null is returned only if index is in
				/// none of the three. Example: index 3 listed only in ItemWeightIndices with weight
				/// 5 gives weight 5, min 1, max 1 and item id itemIds[3].
				/// </summary>
				public static ItemEntry TryCreate(int index, TimedOrdersLevelEntryDef entryDef, string[] itemIds)
				{
					int weight = 1;
					int minItems = 1;
					int maxItems = 1;

					bool hasMinItems = false;
					bool hasMaxItems = false;
					bool hasWeight = false;

					for (int i = 0; i < entryDef.MinItemIndices.Length; ++i)
					{
						if (entryDef.MinItemIndices[i] == index)
						{
							minItems = entryDef.MinItems[i];
							hasMinItems = true;
							break;
						}
					}

					for (int i = 0; i < entryDef.MaxItemIndices.Length; ++i)
					{
						if (entryDef.MaxItemIndices[i] == index)
						{
							maxItems = entryDef.MaxItems[i];
							hasMaxItems = true;
							break;
						}
					}

					weight = 1;
					for (int i = 0; i < entryDef.ItemWeightIndices.Length; ++i)
					{
						if (entryDef.ItemWeightIndices[i] == index)
						{
							weight = entryDef.ItemWeights[i];
							hasWeight = true;
							break;
						}
					}

					if (!hasMinItems && !hasMaxItems && !hasWeight)
					{
						return null;
					}

					return new ItemEntry(index, weight, minItems, maxItems, itemIds[index]);
				}
			}

			private Dictionary<int, ItemEntry> itemEntries = new Dictionary<int, ItemEntry>();

			public TimedOrdersOrderSetEntry(TimedOrdersLevelEntryDef def, string[] itemIds)
			{
				MinCoinReward = def.MinCoinReward;
				MaxCoinReward = def.MaxCoinReward;
				MinXPReward = def.MinXPReward;
				MaxXPReward = def.MaxXPReward;
				RewardId = def.RewardId;
				RewardCount = def.RewardCount;
				HelpRewardId = def.HelpRewardId;
				HelpRewardCount = def.HelpRewardCount;

				// Unions the indices from all three index arrays so each item appears once even
				// when it has a min, a max and a weight. Every index must be within itemIds.
				HashSet<int> indices = new HashSet<int>();
				foreach (short ind in def.MinItemIndices)
				{
					if(!indices.Contains(ind))
					{
						indices.Add(ind);
					}
				}

				foreach (short ind in def.ItemWeightIndices)
				{
					if (!indices.Contains(ind))
					{
						indices.Add(ind);
					}
				}

				foreach (short ind in def.MaxItemIndices)
				{
					if (!indices.Contains(ind))
					{
						indices.Add(ind);
					}
				}

				foreach (int ind in indices)
				{
					ItemEntry entry = ItemEntry.TryCreate(ind, def, itemIds);
					if(entry != null)
					{
						itemEntries.Add(ind, entry);
					}
				}
			}

			/// <summary>
			/// Maps each non-empty item id to its weight; for example, items a (weight 2) and b
			/// (weight 6) give {a:2, b:6}. Two indexes naming the same item id make Add throw.
			/// </summary>
			public Dictionary<string, int> GetWeightedCurve()
			{
				Dictionary<string, int> curve = new Dictionary<string, int>(itemEntries.Count);
				foreach (var entry in itemEntries.Values)
				{
					string itemId = entry.ItemId;
					if (string.IsNullOrEmpty(itemId))
					{
						continue;
					}

					curve.Add(itemId, entry.Weight);
				}
				return curve;
			}

			/// <summary>
			/// Searches linearly by item id and returns null when no entry has that id.
			/// </summary>
			public ItemEntry GetEntryByItemId(string item)
			{
				foreach (var timedOrdersItemEntry in itemEntries.Values)
				{
					if (timedOrdersItemEntry.ItemId == item)
					{
						return timedOrdersItemEntry;
					}
				}
				return null;
			}

			/// <summary>
			/// Returns null when the index has no item entry.
			/// </summary>
			private ItemEntry GetEntry(int index)
			{
				ItemEntry entry;
				if(itemEntries.TryGetValue(index, out entry))
				{
					return entry;
				}

				return null;
			}
		}

		private static Logger logger = LoggerFactory.GetLogger<TimedOrdersCurveDef>();

		public const int MAX_ITEMS = 1000;
		public const string ITEM_NAME_LIST_KEY = "itemnames";

		private Dictionary<int, List<TimedOrdersOrderSetEntry>> timedOrderLevelEntries = new Dictionary<int, List<TimedOrdersOrderSetEntry>>();
		/// <summary>
		/// Returns the live dictionary, so callers that change it also change what
		/// GetOrderSetEntries sees.
		/// </summary>
		public Dictionary<int, List<TimedOrdersOrderSetEntry>> TimedOrderLevelEntries { get { return timedOrderLevelEntries; } }
		
		private int minEntryLevel = int.MaxValue;

		public TimedOrdersCurveDef(string fullConfigPath) : base(null)
		{
			this.fullConfigPath = fullConfigPath;
			this.CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			if (TimedOrdersManager.Instance.TimedOrdersDefs == null)
			{
				logger.Error("No available timed order defs data");
				return;
			}

			foreach (var item in TimedOrdersManager.Instance.TimedOrdersDefs.LevelEntryDefs)
			{
				List<TimedOrdersOrderSetEntry> entries = null;
				// Several level entry defs may share a level; they are appended to one list in
				// source order.
				if(!timedOrderLevelEntries.TryGetValue(item.Level, out entries))
				{
					entries = new List<TimedOrdersOrderSetEntry>();
					timedOrderLevelEntries.Add(item.Level, entries);
				}

				entries.Add(new TimedOrdersOrderSetEntry(item, TimedOrdersManager.Instance.TimedOrdersDefs.ItemIds));

				if(item.Level < minEntryLevel)
				{
					minEntryLevel = item.Level;
				}
			}
		}

		/// <summary>
		/// Falls back to the lowest loaded level, not the nearest lower one. With levels 3, 5 and 8
		/// loaded, level 4 and level 1 both get the level-3 list.
		/// </summary>
		public List<TimedOrdersOrderSetEntry> GetOrderSetEntries(int level)
		{
			if (timedOrderLevelEntries.ContainsKey(level)) 
				return timedOrderLevelEntries[level];
			return timedOrderLevelEntries[minEntryLevel];
		}
	}
}
