/*
 * Replaces the base item icon's tooltip with a header-and-body tooltip for this icon's fish,
 * showing its localized name and its description on a side set per icon in the inspector.
 */
using Core;
using gs.data;
using Kitty.Managers;
using Kitty.UI.Items;
using Kitty.Utils;
using UnityEngine;
using Kitty.DataModel.Fishing;

namespace Kitty.GameStates.World.UI.Feeding.CatSelector
{
    public class WildcardFishItemIcon : ItemIcon
    {
        [SerializeField]
        private TooltipManager.TooltipShowSide tooltipShowSide;

        protected override void OnShowTooltip(GameObject target)
        {
            FishItemDef fishItemDef = ItemManager.GetItemDef<FishItemDef>(ItemId);

            PropertyContainer data = new PropertyContainer();
            data.Set("header_loc_id", LocalizationUtils.Get(fishItemDef.DisplayNameId));
            // The header is localized here, while the fish's Description is passed through
            // unchanged.
            data.Set("body_loc_id", fishItemDef.Description);

            // The tooltip is anchored to the target's transform.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY,
                                       tooltipShowSide,
                                       target.transform,
                                       data);
        }
    }
}
