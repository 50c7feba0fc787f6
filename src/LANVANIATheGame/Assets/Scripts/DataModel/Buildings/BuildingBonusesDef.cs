/*
 * Parses the whole building bonus config in order: bonus types first, then bonus curves that
 * reference types, then per-building bonuses that reference curves.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using UnityEngine;

namespace Kitty.DataModel
{
    public class BuildingBonusesDef
    {
        public IDictionary<string, BuildingBonusTypeDef> BonusTypes { get; private set; }
        public IDictionary<string, IList<BuildingBonusCurveEntryDef>> BonusCurves { get; private set; }
        public IDictionary<string, BuildingBonusDef> BuildingBonuses { get; private set; }

        private const string BONUS_TYPES_PATH = "buildingbonustypes";
        private const string BONUS_CURVES_PATH = "buildingbonuscurves";
        private const string BUILDING_BONUSES_PATH = "buildingbonuses";

        public BuildingBonusesDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                // The order matters because each later lambda reads the property set on the line
                // before. Swapped, curves or bonuses would be resolved against null maps, leaving
                // BonusType or BonusCurve null.
                BonusTypes = GSUtils.OptDictionary(data, BONUS_TYPES_PATH, x => new BuildingBonusTypeDef(x as IDictionary<string, object>));
                BonusCurves = GSUtils.OptDictionary(data, BONUS_CURVES_PATH, x => ParseBonusCurve(x, BonusTypes));
                BuildingBonuses = GSUtils.OptDictionary(data, BUILDING_BONUSES_PATH, x => new BuildingBonusDef(x as IDictionary<string, object>, BonusCurves));
            }
        }

        private IList<BuildingBonusCurveEntryDef> ParseBonusCurve(object data, IDictionary<string, BuildingBonusTypeDef> types)
        {
            var list = data as IList<object>;
            return list == null ? new BuildingBonusCurveEntryDef[0] :
                list.OfType<IDictionary<string, object>>().Select(x => new BuildingBonusCurveEntryDef(x, types)).ToArray();
        }
    }
}
