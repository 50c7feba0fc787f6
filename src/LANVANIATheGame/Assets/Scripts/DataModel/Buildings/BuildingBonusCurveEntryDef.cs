/*
 * One step of a building bonus curve, holding its requirement, bonus type and bonus value, parsed
 * from a dictionary.
 */
using System.Collections.Generic;
using Core;
using gs.data;

namespace Kitty.DataModel
{
    public class BuildingBonusCurveEntryDef
    {
        private const string REQUIREMENT_PATH = "requirement";
        private const string BONUS_TYPE_ID_PATH = "bonustype";
        private const string BONUS_VALUE_PATH = "bonusvalue";

        /// <summary>
        /// Null data leaves every property at its default. BonusType is looked up in types by
        /// BonusTypeId and stays null when the id is empty, types is null, or the id is not a key.
        /// </summary>
        public BuildingBonusCurveEntryDef(IDictionary<string, object> data, IDictionary<string, BuildingBonusTypeDef> types)
        {
            if (data != null)
            {
                Requirement = Data.Opt<int>(data, REQUIREMENT_PATH, 0);
                BonusTypeId = Data.Opt<string>(data, BONUS_TYPE_ID_PATH, null);
                if (!string.IsNullOrEmpty(BonusTypeId) && types != null && types.ContainsKey(BonusTypeId))
                {
                    BonusType = types[BonusTypeId];
                }
                BonusValue = Data.Opt<float>(data, BONUS_VALUE_PATH, 0f);
            }
        }

        public int Requirement { get; private set; }
        public string BonusTypeId { get; private set; }
        public BuildingBonusTypeDef BonusType { get; private set; }
        public float BonusValue { get; private set; }
    }
}
