/*
 * Loads per-storage-type upgrade tiers from config and answers tier lookups. CacheGSData reads the
 * map at fullConfigPath, where each key is a storage type and each value is a list of tier maps,
 * and turns every list element into a StorageUpgradeCurveEntry. GetEntry then finds an entry by
 * storage type and tier number. The constructor sets fullConfigPath before calling CacheGSData
 * because the read depends on it.
 */
using gs;
using gs.log;
using gs.data;
using Kitty.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kitty.DataModel
{
	public class StorageUpgradeCurveDef : BaseDefinition
	{
		public const string CONFIG_PATH = "storageupgradecurve";

		public class StorageUpgradeCurveEntry
		{
			private const string TIER_KEY = "tier";
			private const string CAPACITY_KEY = "capacity";
			private const string COIN_COST_KEY = "coincost";
			private const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";
			private const string RESOURCE_PREFIX_KEY = "resource";
			private const string RESOURCE_COUNT_PREFIX_KEY = "resourcecount";
			private const string LOOT_CURVE_ID_KEY = "lootcurveid";
			private const string DEFAULT_LOOT_CURVE_ID = "storage-default";

			public StorageUpgradeCurveEntry(IDictionary<string, object> data)
			{
				Tier = data.Get<int>(TIER_KEY);
				Capacity = data.Get<int>(CAPACITY_KEY);
				CoinCost = data.Opt<int>(COIN_COST_KEY, 0);
				PremiumCurrencyCost = data.Opt<int>(PREMIUM_CURRENCY_COST_KEY, 0);
				// Reads the numbered pairs resource1/resourcecount1, resource2/resourcecount2 and
				// so on, stopping at the first index where either key is missing. The range is
				// lazy, so only that many indexes are tried. With resource1, resource2 and
				// resource4 present, only the first two are kept. A resource id repeated under two
				// indexes makes ToDictionary throw.
				UpgradeResources = Enumerable.Range(1, int.MaxValue - 1)
					.Select(i => GetResourceEntry(data, i))
					.TakeWhile(x => x != null)
					.ToDictionary(x => x.Value.Key, x => x.Value.Value);
				LootCurveId = data.Opt<string>(LOOT_CURVE_ID_KEY, DEFAULT_LOOT_CURVE_ID);
			}

			public int Tier { get; private set; }
			public int Capacity { get; private set; }
			public int CoinCost { get; private set; }
			public int PremiumCurrencyCost { get; private set; }
			public Dictionary<string, long> UpgradeResources { get; private set; }
			public string LootCurveId { get; private set; }

			private static KeyValuePair<string, long>? GetResourceEntry(IDictionary<string, object> data, int index)
				{
				string resourceKey = RESOURCE_PREFIX_KEY + index;
				string resourceCountKey = RESOURCE_COUNT_PREFIX_KEY + index;

				if (data.Has(resourceKey) && data.Has(resourceCountKey))
					{
					return new KeyValuePair<string, long>(data.Get<string>(resourceKey), data.Get<long>(resourceCountKey));
					}

				return null;
				}
		}

		private static Logger logger = LoggerFactory.GetLogger<StorageUpgradeCurveDef>();

		private Dictionary<string, StorageUpgradeCurveEntry[]> storageUpgradeEntriesMap = new Dictionary<string, StorageUpgradeCurveEntry[]>();

		public StorageUpgradeCurveDef(string fullConfigPath) : base(null)
		{
			this.fullConfigPath = fullConfigPath;
			this.CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!KittyDataManager.Config.ContainsKey(fullConfigPath))
			{
				logger.Error("Path {0} missing from config.", fullConfigPath);
			}

			// Each value is cast with as to a list, and each list element to a map, before it
			// becomes an entry.
			storageUpgradeEntriesMap = KittyDataManager.Config.Get<IDictionary<string, object>>(fullConfigPath)
				.ToDictionary(
					kvp => kvp.Key, 
					kvp => (kvp.Value as IList<object>).Select(x => new StorageUpgradeCurveEntry(x as IDictionary<string, object>)).ToArray()
				);
		}

		/// <summary>
		/// Returns null for an unknown storage type or for a tier not in its list. If a list holds
		/// the same tier twice, the first one wins.
		/// </summary>
		public StorageUpgradeCurveEntry GetEntry(string storageType, int tier)
		{
			if (!storageUpgradeEntriesMap.TryGetValue(storageType, out var tierEntries))
			{
				return null;
			}

			return tierEntries.FirstOrDefault(x => x.Tier == tier);
		}
	}
}
