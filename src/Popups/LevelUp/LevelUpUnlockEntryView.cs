/*
 * Shows one unlocked item in the level-up list. Init stores the item value and hooks the tooltip,
 * and UpdateView sets the async texture's asset id and the localized display name. Tooltip data is
 * looked up by item id and nothing is shown when the lookup returns null.
 */
using gs;
using TMPro;
using UnityEngine;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.UI.Tooltips;

namespace Kitty.UI.Popup
{
    public class LevelUpUnlockEntryView : MonoBehaviour
    {
		[Header("UI Variables")]

        [SerializeField, Tooltip("The icon representing the unlocked item.")]
        private UIAsyncTexture unlockUIAsyncTexture;

        [SerializeField, Tooltip("Displays the name of the unlocked item.")]
        private TextMeshPro unlockNameLabel;

        [SerializeField, Tooltip("Tooltip receiver for unlocked item.")]
        private TooltipReceiver unlockItemToolTipReceiver;

        private LevelUpPopup.LevelUpItemVO itemVO;

        public void Init(LevelUpPopup.LevelUpItemVO itemVO)
        {
            this.itemVO = itemVO;

            // Setup unlock item tooltip
            if (unlockItemToolTipReceiver != null)
            {
                unlockItemToolTipReceiver.Init();
                // Assignment replaces any earlier handler, so re-initialising the entry does not
                // stack tooltip callbacks.
                unlockItemToolTipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        /// <summary>
        /// No-op; the owning unlocks view calls it before destroying the entry.
        /// </summary>
        public void Dispose()
        {
        }

        public void UpdateView()
        {
            // Requires Init first, because the icon and name both come from the stored item
            // definition.
            unlockUIAsyncTexture.TextureAssetId = this.itemVO.ItemDef.IconAssetId;
            // The "{0}" format returns the localized name unchanged.
            unlockNameLabel.text = string.Format("{0}", LocalizationUtils.Get(this.itemVO.ItemDef.DisplayNameId));
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            PropertyContainer tooltipProperties = LootManager.GetTooltipDataForLoot(this.itemVO.ItemDef.Id);
            if (tooltipProperties == null)
            {
                return;
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipProperties);
        }
    }
}
