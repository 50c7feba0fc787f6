/*
 * Shows one bonus reward item as an icon and a localized quantity. It keeps the item id so that a
 * tooltip with the item's display name can be built when the tooltip receiver fires. The handler
 * is attached on the first UpdateView and cleared on destroy.
 */
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social.Competitions
{
    public class LeagueRewardVH : BaseSocialVH
    {
        [SerializeField]
        private UIAsyncTexture itemIcon;

        [SerializeField]
        private TextMeshPro quantityLabel;

        [SerializeField]
        private TooltipReceiver tooltipReciever;

        private string itemId = null;

        /// <summary>
        /// Clearing the event drops this view's handler from the receiver, so nothing is left
        /// pointing at the destroyed view.
        /// </summary>
        private void OnDestroy()
        {
            itemId = null;
            tooltipReciever.ShowTooltipEvent = null;
            
        }
        /// <summary>
        /// This activates the object, so a clone made from an inactive template is shown here.
        /// </summary>
        public void UpdateView(LootEntry entry)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            itemId = entry.Id;
            itemIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(entry.Id));
            // The localized quantity string gets the amount put in place of its {VALUE} token.
            quantityLabel.text = LocalizationUtils.Get("generic-quantity-prefix", new System.Collections.Generic.Dictionary<string, string> {
                { "{VALUE}",entry.Amount.ToString() }
            });

            // The handler is attached only while the event is empty, so calling UpdateView again
            // does not stack duplicate handlers.
            if (tooltipReciever.ShowTooltipEvent == null)
                tooltipReciever.ShowTooltipEvent += ShowToolTip;
        }

        private void ShowToolTip(GameObject target)
        {
            // No tooltip is shown before UpdateView has stored an id.
            if (string.IsNullOrEmpty(itemId))
                return;

            ItemDef def = ItemManager.GetItemDef(itemId);

            PropertyContainer properties = new PropertyContainer();
            properties.Add("loc_id", def.DisplayNameId);

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.BODY, TooltipManager.TooltipShowSide.TOP, target.transform, properties);
        }
    }
}
