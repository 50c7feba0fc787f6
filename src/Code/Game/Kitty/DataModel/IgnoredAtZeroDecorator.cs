/*
 * Wraps another weights modifier and passes its result on only when at least one weight is above
 * zero. Otherwise, or when nothing is wrapped, it reports a shared empty map.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Types;

namespace Kitty.DataModel.Models.Loot.WeightsModifiers {
    public class IgnoredAtZeroDecorator : ILootWeightsModifier {
        private static readonly IDictionary<string, float> REVERT_RESULT = new EmptyDictionary<string, float>();

        private readonly ILootWeightsModifier decorated;

        public IgnoredAtZeroDecorator(ILootWeightsModifier decorated) {
            this.decorated = decorated;
        }

        public IDictionary<string, float> ModifiedWeights {
            get {
                if (decorated != null) {
                    var result = decorated.ModifiedWeights;
                    // A map whose values are all zero or negative counts the same as an empty map.
                    if (result.Any(kvp => kvp.Value > 0)) {
                        return result;
                    }
                }
                return REVERT_RESULT;
            }
        }
    }
}
