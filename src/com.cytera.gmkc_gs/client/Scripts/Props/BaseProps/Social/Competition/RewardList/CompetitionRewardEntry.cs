/*
 * Shows one competition reward entry in either of two modes. Preview mode turns on tooltips and
 * the selection collider, stops the highlight, and picks a locked, known or unknown state. The
 * icon comes from the entry's icon id and is set only when the entry is revealed. Collection mode
 * turns off tooltips, sets the collider and random animation from its flags, and picks a locked,
 * selected or available state. The icon comes from the item id through ItemManager. Presses and
 * tooltip requests are sent as global events with this component as the payload, so listeners read
 * EntryVO from it.
 */
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    public class CompetitionRewardEntry : MonoBehaviour
    {
        private const string UNKNOWN_ITEM = "UnknownItem";
        private const string KNOWN_ITEM = "KnownItem";
        private const string SELECTED_ITEM = "SelectedItem";
        private const string AVAILABLE_ITEM = "AvailableItem";
        private const string SELECTED_KITTEN = "SelectedKitten";
        private const string AVAILABLE_KITTEN = "AvailableKitten";
        private const string KNOWN_KITTEN = "KnownKitten";
        private const string UNKNOWN_KITTEN = "UnknownKitten";
        private const string LOCKED_ITEM = "LockedItem";

        //const for the animation
        private const string SELECTABLE_ANIM_CLIP = "UI_GuildComp_RewardAvailable";

        public string EntryVOGuid
        {
            get
            {
                // This returns an empty string, not null, when no entry has been assigned yet or
                // after destroy.
                return EntryVO == null ? string.Empty : EntryVO.Guid;
            }
        }

        public RewardEntryVO EntryVO { get; private set; }

        [SerializeField]
        private UIStateController rewardTypeUC;

        [SerializeField]
        private UIAsyncTexture rewardIconLabel;

        [SerializeField]
        private TextMeshPro itemQuantityLabel;

        [SerializeField]
        private Collider selectionCollider;

        [SerializeField]
        private Animation highlightAnimation;

        [SerializeField]
        private TooltipReceiver tooltipReceiver;

        [SerializeField]
        private RandomLegacyAnimPlayer randomAnimPlayer;

        public TooltipReceiver TooltipReceiver { get { return tooltipReceiver; } }

        /// <summary>
        /// The tooltip handler is attached once at Start and removed in OnDestroy; the receiver is
        /// null-checked in both places.
        /// </summary>
        private void Start()
        {
            if(tooltipReceiver != null)
                tooltipReceiver.ShowTooltipEvent += OnShowToolTip;
        }

        private void OnDestroy()
        {
            EntryVO = null;

            if (tooltipReceiver != null)
                tooltipReceiver.ShowTooltipEvent -= OnShowToolTip;
        }

        public void Hide()
        {
            if(gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Locked wins over every other flag. Otherwise a kitten uses the kitten states and any
        /// other reward uses the item states, each split by whether it is revealed.
        /// </summary>
        public void UpdateForPreview(RewardEntryVO entryVO)
        {
            EntryVO = entryVO;

            tooltipReceiver.enabled = true;
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            selectionCollider.enabled = true;
            highlightAnimation.Stop();
            // The random idle animation is turned off in preview; collection mode turns it on only
            // when asked.
            randomAnimPlayer.enabled = false;

            string state;
            if (entryVO.IsLocked)
                state = LOCKED_ITEM;
            else if (entryVO.IsKitten)
                state = entryVO.IsReveled ? KNOWN_KITTEN : UNKNOWN_KITTEN;
            else
                state = entryVO.IsReveled ? KNOWN_ITEM : UNKNOWN_ITEM;

            rewardTypeUC.ChangeState(state);

            // Locked or unrevealed entries keep whatever icon and quantity they showed before.
            if (!entryVO.IsLocked && entryVO.IsReveled)
            {
                rewardIconLabel.SetTextureAssetId(entryVO.IconId);
                itemQuantityLabel.text = entryVO.Quantity.ToString();
            }
        }

        /// <summary>
        /// The unlocked flag can lock an entry that is not locked itself. Example: unlocked false
        /// with a selected kitten still gives LockedItem.
        /// </summary>
        public void UpdateForCollection(RewardEntryVO entryVO , bool unlocked, bool collectable, bool animate )
        {
            EntryVO = entryVO;
            // Tooltips are turned off while collecting, so presses go only to OnPressed.
            tooltipReceiver.enabled = false;

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            selectionCollider.enabled = collectable;
            randomAnimPlayer.enabled = animate;
           

            string state;
            if (entryVO.IsLocked || !unlocked)
                state = LOCKED_ITEM;
            else if (entryVO.IsKitten)

                state = entryVO.IsSelected ?  SELECTED_KITTEN : AVAILABLE_KITTEN;
            else
                state = entryVO.IsSelected ? SELECTED_ITEM : AVAILABLE_ITEM;

            rewardTypeUC.ChangeState(state);

            // Any state other than LockedItem means the entry is visible, so the icon and quantity
            // are filled from the item id.
            if(state != LOCKED_ITEM)
            {
                rewardIconLabel.SetTextureAssetId(ItemManager.GetIconAssetKey(entryVO.ItemId));
                itemQuantityLabel.text = entryVO.Quantity.ToString();
            }
        }

        /// <summary>
        /// This component is the event payload, so the listener can read EntryVO and EntryVOGuid
        /// from it.
        /// </summary>
        public void OnPressed()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_REWARD_ENTRY_PRESSED", this);
        }
        /// <summary>
        /// The receiver's target object is ignored; the event carries this component, as in
        /// OnPressed.
        /// </summary>
        private void OnShowToolTip(GameObject go)
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_REWARD_SHOW_TOOLTIP", this);
        }
    }
}
