/*
 * Builds an OR loot table from config. Each entry under the table's entry map becomes either a
 * single-item table (when it names an item) or a nested table looked up by table id. Only entries
 * available to the player are kept. Each roll makes a number of weighted random picks among those
 * entries and merges the loot each pick yields.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty.Managers;

namespace Kitty.DataModel {
    /// <summary>
    /// OR loot tables include entries they refer to, with specified chances for each entry to be included.
    /// 
    /// When configuring an OR loot table, it is required that all specified percentages should add up to 100% for the table.
    /// </summary>
    public class OrLootTableModel : BaseLootTableModel {
        /// <summary>
        /// Filled once in the constructor, so gating and blacklist checks happen when the table is
        /// built, not when it is rolled.
        /// </summary>
        private readonly IList<BaseLootTableModel> availableEntries = new List<BaseLootTableModel>();

        public OrLootTableModel(string lootTablePath, BaseLootTableEntryDef def, ICollection<string> blacklist)
            : base(lootTablePath, def, blacklist) {
            foreach (BaseLootTableEntryDef entryDef in LootTableEntries) {
                BaseLootTableModel lootTable;
                if (string.IsNullOrEmpty(entryDef.ItemId)) {
                    // Nested tables receive this entry's def and the same blacklist, so the
                    // blacklist is passed down to every level.
                    lootTable = LootManager.GetLootModel(entryDef.TableId, entryDef, blacklist);
                } else {
                    lootTable = new SingleItemLootTableModel(entryDef, blacklist);
                }

                if (lootTable.AvailableForPlayer) {
                    logger.Debug("[OR Loot Table {0}]: Registering entry {1}", lootTablePath, entryDef);
                    availableEntries.Add(lootTable);
                } else {
                    logger.Debug("[OR Loot Table {0}]: Skipping inaccessible entry {1}", lootTablePath, entryDef);
                }
            }

            if (!availableEntries.Any()) {
                logger.Info("After gating, loot table has no valid entries {0}.", lootTablePath);
            }
        }

        public override bool AvailableForPlayer {
            get { return availableEntries.Any(); }
        }

        public override LootContainerModel GetLoot(IDictionary<string, float> weightsModifiers, float countMultiplier) {
            LootContainerModel lootContainer = new LootContainerModel();
            // Weights are rebuilt on each roll because GetPercentage can depend on the modifiers
            // passed in. For example, items at 60 and 40 with a 0.5 multiplier on the second get
            // weights 60 and 20.
            WeightedRandomizer<BaseLootTableModel> randomizer = new WeightedRandomizer<BaseLootTableModel>();
            foreach (BaseLootTableModel entry in availableEntries) {
                randomizer.AddEntry(entry, entry.GetPercentage(weightsModifiers));
            }
            // The pick count comes from this table's own Min/Max range times countMultiplier,
            // rounded up. For example, range 1–2 with 1.5 gives 2 or 3. The same multiplier is
            // passed into each chosen entry, so nested counts are scaled again.
            var iterations = GetRandomLootCount(Def, countMultiplier);
            for (int i = 0; i < iterations; ++i) {
                BaseLootTableModel lootTable = randomizer.GetRandomEntry();
                // A null pick is logged and skipped; the remaining iterations still run.
                if (lootTable == null) {
                    logger.Warn("Could not get a find a valid Loot Table entry from the randomizer (table: {0})", fullConfigPath);
                    continue;
                }
                logger.Debug("[OR Loot Table {0}]: Selected entry {1}", fullConfigPath, lootTable.Def);
                lootContainer.Combine(lootTable.GetLoot(weightsModifiers, countMultiplier));
            }
            return lootContainer;
        }
    }
}
