using System;
using System.Collections.Generic;
using Core;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.DataModel {
    public abstract class BaseLootTableModel : BaseModel {
        public const string ENTRY_MAP_KEY = "entrymap";

        protected ICollection<string> blacklist;

        public abstract bool AvailableForPlayer { get; }

        /// <summary>
        /// Called when a Loot Table is actually rolled.
        /// </summary>
        /// <param name="weightsModifiers">The optional set of weights modifiers applied to relevant items in more complex loot data.</param>
        /// <param name="countMultiplier">The multiplier applied to the number of loot entries for this particular loot table</param>
        public abstract LootContainerModel GetLoot(IDictionary<string, float> weightsModifiers, float countMultiplier);

        /// <summary>
        /// A null blacklist becomes an empty array, so subclasses can call Contains without a null
        /// check. A null or empty config path skips loading, and LootTableEntries then stays null.
        /// </summary>
        protected BaseLootTableModel(string fullConfigPath, BaseLootTableEntryDef def, ICollection<string> blacklist) {
            this.fullConfigPath = fullConfigPath;
            Def = def;
            this.blacklist = blacklist ?? new string[0];

            if (!string.IsNullOrEmpty(fullConfigPath)) {
                LoadDefs();
            }
        }

        public BaseLootTableEntryDef Def { get; private set; }

        protected List<BaseLootTableEntryDef> LootTableEntries { get; private set; }

        public virtual int GetRandomLootCount(BaseLootTableEntryDef lootTableEntryDef, float countMultiplier) {
            // A table with no entry def counts as a single roll.
            if (lootTableEntryDef == null) {
                return 1;
            }

            // The int overload of Random.Range excludes its maximum, so the +1 makes MaxCount
            // reachable. Rounding up means min 1, max 3 and multiplier 1.5 can give ceil(3 * 1.5)
            // = 5. Any positive multiplier on a nonzero count gives at least 1.
            int originalCount = UnityEngine.Random.Range(lootTableEntryDef.MinCount, lootTableEntryDef.MaxCount + 1);
            return Mathf.CeilToInt(originalCount * countMultiplier);
        }

        public virtual float GetPercentage(IDictionary<string, float> weightsModifiers) {
            return Def.Percentage;
        }

        private void LoadDefs() {
            LootTableEntries = new List<BaseLootTableEntryDef>();

            // Load the all the possible model ids we can get
            string path = fullConfigPath + "." + ENTRY_MAP_KEY;
            // Only the keys under entrymap are read here. Each key becomes an entry def at "<table
            // path>.entrymap.<key>".
            Dictionary<string, object> dataMap = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, path);
            foreach (string entryId in dataMap.Keys) {
                LootTableEntries.Add(new BaseLootTableEntryDef(path + "." + entryId));
            }
        }

        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseLootTableModel>();
    }
}
