/*
 * Builds an AND loot table in the same way as the OR table, keeping only entries available to the
 * player, but a roll considers every entry instead of picking one. In each iteration, each entry
 * is tested on its own against its percentage, and the loot of each entry that passes is merged
 * in.
 */
using System.Collections.Generic;
using System.Linq;
using Kitty.Managers;

namespace Kitty.DataModel {
    /// <summary>
    /// AND loot tables include all entries they refer to, with (optionally) chances for certain entries to be skipped.
    /// 
    /// When configuring an AND loot table, it is recommended that all percentages fall between 0.0 and 100.0, though it is technically possible of setting
    /// them higher or lower.
    /// </summary>
    public class AndLootTableModel : BaseLootTableModel {
        /// <summary>
        /// Filled once in the constructor. Unlike the OR table, an empty list is not logged here.
        /// </summary>
        private readonly IList<BaseLootTableModel> availableEntries = new List<BaseLootTableModel>();

        public AndLootTableModel(string lootTablePath, BaseLootTableEntryDef def, ICollection<string> blacklist)
            : base(lootTablePath, def, blacklist) {
            foreach (BaseLootTableEntryDef entryDef in LootTableEntries) {
                BaseLootTableModel lootTable;
                if (string.IsNullOrEmpty(entryDef.ItemId)) {
                    lootTable = LootManager.GetLootModel(entryDef.TableId, entryDef, blacklist);
                } else {
                    lootTable = new SingleItemLootTableModel(entryDef, blacklist);
                }

                if (lootTable.AvailableForPlayer) {
                    logger.Debug("[AND Loot Table {0}]: Registering entry {1}", lootTablePath, entryDef);
                    availableEntries.Add(lootTable);
                } else {
                    logger.Debug("[AND Loot Table {0}]: Skipping inaccessible entry {1}", lootTablePath, entryDef);
                }
            }
        }

        public override bool AvailableForPlayer {
            get { return availableEntries.Any(); }
        }

        public override LootContainerModel GetLoot(IDictionary<string, float> weightsModifiers, float countMultiplier) {
            LootContainerModel lootContainer = new LootContainerModel();
            // The iteration count comes from this table's Min/Max range scaled by countMultiplier.
            // With 2 iterations, an entry at 100 is added twice.
            var iterations = GetRandomLootCount(Def, countMultiplier);
            for (int i = 0; i < iterations; ++i) {
                foreach (BaseLootTableModel entry in availableEntries) {
                    // An entry is kept when a uniform draw from 0 to 100 is at or below its
                    // percentage. A percentage of 100 or more always includes it, 30 passes about
                    // 30% of the time, and 0 almost never passes.
                    if (entry.GetPercentage(weightsModifiers) < UnityEngine.Random.Range(0.0f, 100.0f)) {
                        logger.Debug("[AND Loot Table {0}]: Randomly skipped entry {1}", fullConfigPath, entry.Def);
                        continue;
                    }
                    logger.Debug("[AND Loot Table {0}]: Adding entry {1}", fullConfigPath, entry.Def);
                    lootContainer.Combine(entry.GetLoot(weightsModifiers, countMultiplier));
                }
            }
            return lootContainer;
        }
    }
}
