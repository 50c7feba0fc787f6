/*
 * Supplies loot weight changes driven by the next region the player can unlock. Setting
 * NextUnlockableRegion rebuilds an inner modifier from the region's item requirements and the loot
 * curve set its LootCurveId points to. ModifiedWeights passes through to that modifier, or returns
 * a shared empty dictionary when there is none. Assigning the same reference again does nothing. A
 * null region, null requirements or an unknown curve set leave no modifier; the last two are
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using Kitty.DataModel;
using Kitty.DataModel.Definitions.Loot.WeightsModifiers;
using Kitty.DataModel.Models.Inventory;
using Kitty.DataModel.Models.Loot;
using Kitty.DataModel.Models.Loot.WeightsModifiers;

namespace Kitty.GameStates.World.Regions {
    public class RegionsLootWeightsModifier : ILootWeightsModifier {
        /// <summary>
        /// Shared empty result used whenever no modifier is active.
        /// </summary>
        private static readonly IDictionary<string, float> FALLBACK_WEIGHTS = new Core.Types.EmptyDictionary<string, float>();
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<RegionsLootWeightsModifier>();

        private readonly ILootProvider lootManager;
        private readonly IInventoryManager inventoryManager;
        private RegionDef lastRegion;
        private ILootWeightsModifier currentModifier;

        public RegionsLootWeightsModifier(ILootProvider lootManager, IInventoryManager inventoryManager) {
            this.lootManager = lootManager;
            this.inventoryManager = inventoryManager;
        }

        public RegionDef NextUnlockableRegion {
            set {
                // A reference check, so a different instance with equal contents still triggers a
                // rebuild, while reassigning the same instance never rechecks the curve lookup.
                if (ReferenceEquals(lastRegion, value)) {
                    return;
                }

                lastRegion = value;
                // Cleared before any check, so every early return below leaves the fallback
                // weights in place.
                currentModifier = null;
                if (value == null) {
                    return;
                }

                IDictionary<string, long> requirements = value.ItemRequirements;
                if (requirements == null) {
                    logger.Info("Ignoring loot weight mods for region {0}; region has null item requirements", new object[] { value.Id });
                    return;
                }

                ILootWeightCurveSetDef curveSetDef = lootManager.GetLootWeightCurveSetDef(value.LootCurveId);
                if (curveSetDef == null) {
                    logger.Error("Failed to find loot curve set definition with ID {0} associated with region {1}", new object[] { value.LootCurveId, value.Id });
                    return;
                }

                // The requirements are serialized to JSON only when debug logging is on.
                if (logger.IsDebugEnabled) {
                    var requirementsJson = gs.data.JSON.Stringify(
                        requirements.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value),
                        Newtonsoft.Json.Formatting.None);
                    logger.Debug("Updating region loot weights modifier to use loot curve with ID {0}; region requirements are {1}", new object[] { value.LootCurveId, requirementsJson });
                }

                currentModifier = CreateModifier(curveSetDef, requirements);
            }
        }

        public IDictionary<string, float> ModifiedWeights {
            get { return currentModifier == null ? FALLBACK_WEIGHTS : currentModifier.ModifiedWeights; }
        }

        /// <summary>
        /// The default modifier, built from the inventory, the curve set's items and the region
        /// requirements, is wrapped in IgnoredAtZeroDecorator.
        /// </summary>
        private ILootWeightsModifier CreateModifier(ILootWeightCurveSetDef curveSetDef, IDictionary<string, long> regionRequirements) {
            return new IgnoredAtZeroDecorator(new DefaultLootWeightsModifier(inventoryManager, curveSetDef.Items, regionRequirements));
        }
    }
}
