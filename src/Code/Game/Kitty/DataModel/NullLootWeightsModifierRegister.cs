/*
 * Stands in for a weights register when no modifiers should apply. Register and unregister calls
 * do nothing, and the weights are always this instance's empty dictionary.
 */
using System.Collections.Generic;
using Core.Types;

namespace Kitty.DataModel.Models.Loot.WeightsModifiers {
    public class NullLootWeightsModifierRegister : ILootWeightsModifierRegister {
        private readonly IDictionary<string, float> nullWeights = new EmptyDictionary<string, float>();

        public IDictionary<string, float> ModifiedWeights {
            get { return nullWeights; }
        }

        public void RegisterModifier(ILootWeightsModifier mod) {
        }

        public void UnregisterModifier(ILootWeightsModifier mod) {
        }
    }
}
