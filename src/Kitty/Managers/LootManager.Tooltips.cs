using Core;
using Kitty.DataModel;

namespace Kitty.Managers
{
    /// <summary>
    /// The tooltip of a loot item (TooltipManager's HEADER_BODY): the item's name as the header and its description
    /// as the body, both localization ids.
    /// </summary>
    public static partial class LootManager
    {
        public const string TOOLTIP_HEADER_KEY = "header_loc_id";
        public const string TOOLTIP_BODY_KEY = "body_loc_id";

        /// <summary>The tooltip data for the item, or null when there is no such item.</summary>
        public static PropertyContainer GetTooltipDataForLoot(string itemId)
        {
            ItemDef itemDef = string.IsNullOrEmpty(itemId) ? null : ItemManager.GetItemDef(itemId);
            if (itemDef == null)
            {
                return null;
            }

            PropertyContainer data = new PropertyContainer(TOOLTIP_HEADER_KEY, itemDef.DisplayNameId);
            if (!string.IsNullOrEmpty(itemDef.Description))
            {
                data.Add(new PropertyContainer.Property(TOOLTIP_BODY_KEY, itemDef.Description));
            }
            return data;
        }

        public static PropertyContainer GetTooltipDataForLoot(LootModel loot)
        {
            return loot == null ? null : GetTooltipDataForLoot(loot.ItemId);
        }
    }
}
