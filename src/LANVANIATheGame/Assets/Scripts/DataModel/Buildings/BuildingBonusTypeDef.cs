/*
 * Display data for one kind of building bonus: name and description string ids, an icon asset id,
 * and an auto-bonus-on-level-up flag.
 */
using System.Collections.Generic;
using gs.data;

namespace Kitty.DataModel
{
    public class BuildingBonusTypeDef
    {
        private const string DISPLAY_NAME_ID_PATH = "displaynameid";
        private const string DESCRIPTION_STRING_ID_PATH = "descriptionstringid";
        private const string ICON_ASSET_ID_PATH = "iconassetid";
        private const string AUTO_BONUS_ON_LEVEL_UP_PATH = "autobonus";

        /// <summary>
        /// Null data leaves the three ids null and AutoBonusOnLevelUp false. Otherwise, missing
        /// keys fall back to those same values through the defaults passed to Data.Opt.
        /// </summary>
        public BuildingBonusTypeDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                DisplayNameId = Data.Opt<string>(data, DISPLAY_NAME_ID_PATH, null);
                DescriptionStringId = Data.Opt<string>(data, DESCRIPTION_STRING_ID_PATH, null);
                IconAssetId = Data.Opt<string>(data, ICON_ASSET_ID_PATH, null);
                AutoBonusOnLevelUp = Data.Opt<bool>(data, AUTO_BONUS_ON_LEVEL_UP_PATH, false);
            }
        }

        public string DisplayNameId { get; private set; }
        public string DescriptionStringId { get; private set; }
        public string IconAssetId { get; private set; }
        public bool AutoBonusOnLevelUp { get; private set; }
    }
}
