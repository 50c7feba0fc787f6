using System.Collections.Generic;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.DataModel.Definitions.Loot.WeightsModifiers;
using Kitty.DataModel.Models.Loot;
using Kitty.DataModel.Models.Loot.WeightsModifiers;

namespace Kitty.Managers
{
    /// <summary>
    /// Loot tables, config "loottables.&lt;id&gt;": {"type": "or" | "and", "entrymap": {entry: {"itemid" or
    /// "tableid", "mincount", "maxcount", "percentage"}}}. An OR table rolls one of its entries by weight
    /// (percentage, times the weights modifiers' factor for an item), an AND table each entry with its
    /// percentage as chance; an entry gives an item count drawn between mincount and maxcount or rolls a nested
    /// table. Entries the player cannot get yet (ItemManager.MeetsGatingRequirement) are left out.
    /// Loot weight curves (for the weights modifiers) are config "lootcurves.&lt;id&gt;".
    /// </summary>
    public static partial class LootManager
    {
        public const string LOOT_TABLES_CONFIG_PATH = "loottables";
        public const string LOOT_CURVES_CONFIG_PATH = "lootcurves";
        public const string TYPE_KEY = "type";
        public const string AND_TYPE = "and";
        public const string OR_TYPE = "or";

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.LootManager");

        private static readonly ILootWeightsModifierRegister lootWeightsModifierRegister = new AveragingLootWeightsModifierRegister();
        private static readonly ILootProvider lootProviderAdapter = new LootProviderAdapter();

        public static ILootWeightsModifierRegister LootWeightsModifierRegister
        {
            get { return lootWeightsModifierRegister; }
        }

        public static ILootProvider AdaptLootProvider()
        {
            return lootProviderAdapter;
        }

        /// <summary>Rolls the table count times; countMultiplier scales the item counts. Empty for an unknown table.</summary>
        public static LootContainerModel GetLoot(string lootTableId, int count = 1, float countMultiplier = 1f)
        {
            LootContainerModel loot = new LootContainerModel();
            BaseLootTableModel table = GetLootModel(lootTableId, null, null);
            if (table == null)
            {
                return loot;
            }
            IDictionary<string, float> weights = lootWeightsModifierRegister.ModifiedWeights;
            for (int i = 0; i < count; i++)
            {
                loot.Combine(table.GetLoot(weights, countMultiplier));
            }
            return loot;
        }

        /// <summary>The model of a loot table (as an entry with def, or the top table when def is null), or null.</summary>
        public static BaseLootTableModel GetLootModel(string lootTableId, BaseLootTableEntryDef def, ICollection<string> blacklist)
        {
            string path = LOOT_TABLES_CONFIG_PATH + "." + lootTableId;
            Client api = GS.Api;
            if (string.IsNullOrEmpty(lootTableId) || api == null || !Data.Has(api.Config, path))
            {
                logger.Error("Unknown loot table {0}", lootTableId);
                return null;
            }
            string type = Data.Opt<string>(api.Config, path + "." + TYPE_KEY, OR_TYPE);
            if (type == AND_TYPE)
            {
                return new AndLootTableModel(path, def, blacklist);
            }
            if (type != OR_TYPE)
            {
                logger.Warn("Loot table {0} has unknown type {1}; rolled as an OR table", lootTableId, type);
            }
            return new OrLootTableModel(path, def, blacklist);
        }

        /// <summary>Gives the loot to the player (inventory or currency); returns the change to show.</summary>
        public static IDeltaContext ClaimLoot(LootModel loot, string category, string action, string src)
        {
            if (loot == null)
            {
                return null;
            }
            return InventoryManager.AddLootInventoryItem(loot.ItemId, loot.Count, category, action, src);
        }

        public static ILootWeightCurveSetDef GetLootWeightCurveSetDef(string id)
        {
            Client api = GS.Api;
            IDictionary<string, object> data = api == null ? null : Data.Opt<IDictionary<string, object>>(api.Config, LOOT_CURVES_CONFIG_PATH + "." + id, null);
            if (data == null)
            {
                logger.Error("Unknown loot curve set {0}", id);
                return null;
            }
            return new WeightCurveSetDef(data);
        }

        private class LootProviderAdapter : ILootProvider
        {
            public ILootWeightsModifierRegister LootWeightsModifierRegister
            {
                get { return LootManager.LootWeightsModifierRegister; }
            }

            public LootContainerModel GetLoot(string lootTableId)
            {
                return LootManager.GetLoot(lootTableId);
            }

            public ILootWeightCurveSetDef GetLootWeightCurveSetDef(string id)
            {
                return LootManager.GetLootWeightCurveSetDef(id);
            }
        }
    }
}
