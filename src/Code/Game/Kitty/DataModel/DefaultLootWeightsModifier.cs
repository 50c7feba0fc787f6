/*
 * Produces per-item weight multipliers from the player's current inventory. For each item id in
 * the ask amounts that also has a curve definition, the curve is evaluated with the count held and
 * the amount asked. Items with no curve are left out of the map instead of getting a default
 * value.
 */
using System.Collections.Generic;
using Kitty.DataModel.Definitions.Loot.WeightsModifiers;
using Kitty.DataModel.Models.Inventory;

namespace Kitty.DataModel.Models.Loot.WeightsModifiers {
    public class DefaultLootWeightsModifier : ILootWeightsModifier {
        private readonly IInventoryManager inventoryManager;
        private readonly IDictionary<string, ILootWeightCurveDef> curveDefs;
        private readonly IDictionary<string, long> askAmounts;

        public DefaultLootWeightsModifier(IInventoryManager inventoryManager, IDictionary<string, ILootWeightCurveDef> curveDefs,
            IDictionary<string, long> askAmounts) {
            this.inventoryManager = inventoryManager;
            this.curveDefs = curveDefs;
            this.askAmounts = askAmounts;
        }

        public IDictionary<string, float> ModifiedWeights {
            get {
                // A new dictionary is built on each read, so callers always see the inventory
                // counts of that moment.
                Dictionary<string, float> modifiers = new Dictionary<string, float>();
                foreach (var kvp in askAmounts) {
                    string itemId = kvp.Key;
                    ILootWeightCurveDef curveDef;
                    if (curveDefs.TryGetValue(itemId, out curveDef)) {
                        modifiers[itemId] = curveDef.Evaluate(inventoryManager.InventoryItemCount(itemId), kvp.Value);
                    }
                }
                return modifiers;
            }
        }
    }
}
