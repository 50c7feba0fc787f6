/*
 * Bonus settings for one building entry, holding a sort index, an item id and the bonus curve it
 * uses, parsed from a dictionary.
 */
using System.Collections.Generic;
using Core;
using gs.data;

namespace Kitty.DataModel
{
    public class BuildingBonusDef
    {
        private const string SORT_INDEX_PATH = "sortidx";
        private const string BONUS_CURVE_PATH = "bonuscurve";
        private const string ITEM_ID_PATH = "itemid";

        /// <summary>
        /// The curve is resolved by id from the already parsed bonusCurves. It stays null when the
        /// id is empty, the map is null, or the id is unknown. Null data leaves everything at
        /// defaults.
        /// </summary>
        public BuildingBonusDef(IDictionary<string, object> data, IDictionary<string, IList<BuildingBonusCurveEntryDef>> bonusCurves)
        {
            if (data != null)
            {
                SortIndex = Data.Opt<int>(data, SORT_INDEX_PATH, 0);
                BonusCurveId = Data.Opt<string>(data, BONUS_CURVE_PATH, null);
                if (!string.IsNullOrEmpty(BonusCurveId) && bonusCurves != null && bonusCurves.ContainsKey(BonusCurveId))
                {
                    BonusCurve = bonusCurves[BonusCurveId];
                }
                ItemId = Data.Opt<string>(data, ITEM_ID_PATH, null);
            }
        }

        public int SortIndex { get; private set; }
        public string BonusCurveId { get; private set; }
        public IList<BuildingBonusCurveEntryDef> BonusCurve { get; private set; }
        public string ItemId { get; private set; }
    }
}
