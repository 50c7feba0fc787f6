/*
 * Merges the weight multipliers of all registered modifiers into one map by averaging, per item
 * id, the values the modifiers report for it. Registering an equal modifier twice has no effect,
 * and the merged map is rebuilt on every read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Kitty.DataModel.Models.Loot.WeightsModifiers {
    public class AveragingLootWeightsModifierRegister : ILootWeightsModifierRegister {
        private readonly IList<ILootWeightsModifier> modifiers = new List<ILootWeightsModifier>();

        public IDictionary<string, float> ModifiedWeights {
            get {
                // An item reported by only one modifier keeps that modifier's value. For example,
                // 2.0 and 0.5 for the same id give 1.25. With no modifiers registered the result
                // is an empty dictionary.
                return modifiers.SelectMany(x => x.ModifiedWeights)
                                .GroupBy(kvp => kvp.Key, (key, group) => new {
                                    // The Average extension function requires a delegate to select the float value from the grouping.
                                    ItemId = key,
                                    WeightsSum = group.Average(kvp => kvp.Value)
                                })
                                .ToDictionary(arg => arg.ItemId, arg => arg.WeightsSum);
            }
        }

        public void RegisterModifier(ILootWeightsModifier mod) {
            if (!modifiers.Contains(mod)) {
                modifiers.Add(mod);
            }
        }

        public void UnregisterModifier(ILootWeightsModifier mod) {
            modifiers.Remove(mod);
        }
    }
}
