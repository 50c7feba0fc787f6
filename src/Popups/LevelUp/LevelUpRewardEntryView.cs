/*
 * Shows one reward in the level-up list. Init stores the item value and hooks the tooltip, and
 * UpdateView fills the amount label from a localized template that combines the amount with the
 * item's icon. Tooltip data is looked up by item id and nothing is shown when the lookup returns
 * null.
 */
using gs;
using UnityEngine;
using Core;
using TMPro;
using Kitty;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.UI.Tooltips;

namespace Kitty.UI.Popup
{
    public class LevelUpRewardEntryView : MonoBehaviour
    {
        [Header("UI Variables")]

        [SerializeField, Tooltip("Displays the reward amount.")]
        private TextMeshPro rewardAmountLabel;

        [SerializeField, Tooltip("Tooltip receiver for reward item.")]
        private TooltipReceiver rewardItemToolTipReceiver;

        private LevelUpPopup.LevelUpItemVO itemVO;

        public void Init(LevelUpPopup.LevelUpItemVO itemVO)
        {
            this.itemVO = itemVO;

            // Setup reward item tooltip
            if (rewardItemToolTipReceiver != null)
            {
                rewardItemToolTipReceiver.Init();
                // Assignment replaces any earlier handler, so a re-initialised entry still answers
                // with only one tooltip.
                rewardItemToolTipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        /// <summary>
        /// No-op; the owning view calls it before destroying the entry.
        /// </summary>
        public void Dispose()
        {
        }

        public void UpdateView()
        {
            // Requires Init first. The "value_icon" template gets {VALUE} replaced with the amount
            // (for example "250") and {ICON} replaced with the item's icon asset id.
            this.rewardAmountLabel.text = LocalizationUtils.Get("value_icon", new System.Collections.Generic.Dictionary<string, string>() { { "{VALUE}", this.itemVO.Amount.ToString() }, { "{ICON}", this.itemVO.ItemDef.IconAssetId } });
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            PropertyContainer tooltipProperties = LootManager.GetTooltipDataForLoot(this.itemVO.ItemDef.Id);
            // A missing tooltip definition silently shows nothing.
            if (tooltipProperties == null)
            {
                return;
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipProperties);
        }
    }
}
