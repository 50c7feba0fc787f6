/*
 * Leaf loot table for one item. A roll yields that item with a count drawn from the entry's
 * Min–Max range times the multiplier, and its weight can be scaled by a per-item modifier. It
 * loads no child entries, because it passes a null config path to the base.
 */
using System;
using System.Collections.Generic;
using Kitty.Managers;

namespace Kitty.DataModel {
    /// <summary>
    /// Single-item loot table simply returns an item with the count being a bounded range.
    /// </summary>
    public class SingleItemLootTableModel : BaseLootTableModel {
        private readonly BaseLootTableEntryDef entry;

        public SingleItemLootTableModel(BaseLootTableEntryDef entry, ICollection<string> blacklist)
            : base(null, entry, blacklist) {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            if (string.IsNullOrEmpty(entry.ItemId)) {
                throw new ArgumentException(@"Entry must have an Item ID defined", "entry");
            }

            this.entry = entry;
        }

        public override bool AvailableForPlayer {
            // The blacklist is never null here, because the base constructor substitutes an empty
            // array for null.
            get { return ItemManager.MeetsGatingRequirement(entry.ItemId) && !blacklist.Contains(entry.ItemId); }
        }

        public override LootContainerModel GetLoot(IDictionary<string, float> weightsModifiers, float countMultiplier) {
            LootContainerModel lootContainer = new LootContainerModel();
            var size = GetRandomLootCount(entry, countMultiplier);
            logger.Debug("[SINGLE Loot Table {0}]: Adding item {1} x{2}", fullConfigPath, entry.ItemId, size);
            // A count of zero, for example from MinCount 0 or a zero multiplier, adds nothing, and
            // the container is returned empty.
            if (size > 0) {
                lootContainer.AddLoot(new LootModel(entry.ItemId, size));
            }
            return lootContainer;
        }

        public override float GetPercentage(IDictionary<string, float> weightsModifiers) {
            float weight;
            // With no modifier map, or no modifier for this item, the configured percentage is
            // used unchanged. Otherwise it is multiplied: 25 with a modifier of 2.0 gives 50.
            return (weightsModifiers == null || !weightsModifiers.TryGetValue(entry.ItemId, out weight))
                ? Def.Percentage
                : Def.Percentage*weight;
        }
    }
}
