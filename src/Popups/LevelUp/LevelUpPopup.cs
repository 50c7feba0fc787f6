/*
 * Drives the popup shown when the account gains a level. Init reads the new level and the claimed
 * rewards from the popup properties, builds item value objects for the rewards and for goods
 * unlocked at that level, and passes them to the two views before refreshing them. The done
 * button, the back button and a veil click all go through OnButtonClick, which spawns reward tween
 * effects, invokes the CTA callback, stops FPS sampling, sends a stats event and hides the popup.
 * When the hide finishes, a chain of CRM tasks is queued, with an extra task at the maximum level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Kitty.AsyncTasks;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Popup
{
    public class LevelUpPopup : BasePopup
    {
        /// <summary>
        /// Immutable pairing of an item definition with a count. The count defaults to 1, which is
        /// what every unlock entry receives.
        /// </summary>
        public sealed class LevelUpItemVO
        {
            private ItemDef itemDef;
            private long amount;
            
            public LevelUpItemVO(ItemDef itemDef, long amount = 1)
            {
                this.itemDef = itemDef;
                this.amount = amount;
            }

            public ItemDef ItemDef
            {
                get { return itemDef; }
            }

            public long Amount
            {
                get { return amount; }
            }
        }

        public const string ON_LEVEL_UP_POPUP_CLOSED = "OnLevelUpCatClosed";

        [Header("UI Variables")]

        [SerializeField, Tooltip("The done button.")]
        private UIButton doneButton;

        [SerializeField, Tooltip("The rewards view container.")]
        private LevelUpRewardsView rewardsView;

        [SerializeField, Tooltip("The unlocks view container")]
        private LevelUpUnlocksView unlocksView;

        [SerializeField, Tooltip("The new level label")]
        private TMPro.TextMeshPro levelLabel;

        private long newLevel;

        private List<LevelUpRewardItem> unlockedItemList;

        private LootContainerModel rewards;
        /// <summary>
        /// Kept from Init so OnButtonClick spawns effects for the same rewards that were listed;
        /// when it is null, no reward entries are built and no effects are spawned.
        /// </summary>
        private ICollection<ClaimedLootModel> claimedRewards;

        public override void Init(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, PropertyContainer properties)
        {
            // FPS sampling starts here and stops in OnButtonClick, so the tracked stats cover the
            // time the popup is open.
            FPSTracker.Enable(true);

            base.Init(popupDef, ctaCallback, cancelCallback, properties);

            // Make sure we don't have duplicate veil handlers!
            PanelManager.VeilTouchHandler.RemoveVeilTouch(OnVeilClicked);

            // Grab the new level, update the label.
            this.newLevel = properties.Get<long>("level");
            // The label shows the raw number, for example "12" for level 12.
            levelLabel.text = newLevel.ToString();

            // Setup the rewards view.
            List<LevelUpItemVO> rewardItemList = new List<LevelUpItemVO>();
            claimedRewards = properties.Get<ICollection<ClaimedLootModel>>("claimedRewards");
            if (claimedRewards != null)
            {
                foreach (var claimed in claimedRewards)
                {
                    // Rewards whose item id has no definition are skipped, so the view can list
                    // fewer entries than were claimed.
                    ItemDef rewardItemDef = ItemManager.GetItemDef(claimed.Loot.ItemId);
                    if (rewardItemDef != null)
                    {
                        rewardItemList.Add(new LevelUpItemVO(rewardItemDef, claimed.Loot.Count));
                    }
                }
            }
            rewardsView.Init(rewardItemList);

            // Setup the unlocks view.
            List<LevelUpItemVO> unlockItemDefList = new List<LevelUpItemVO>();
            // Only goods without a quest flag are listed, and each gets the default amount of 1.
            unlockItemDefList = GoodsManager.GetAllUnlockedGoodsAtAccountLevel(newLevel).Where(good =>
                                                                                { return good.ItemQuestFlag == ItemDef.QuestFlag.None; })
                                                                                    .Select(good => {return new LevelUpItemVO(good); }).ToList();
            unlocksView.Init(unlockItemDefList);
            
            // Play level up sound.
            AudioManager.PlayAudio("sfx_level_up", 0.0f, false, false);

            // Update view.
            UpdateView();
        }

        public override void Dispose()
        {
            base.Dispose();

            rewardsView.Dispose();
            unlocksView.Dispose();
        }

        protected override void OnHideComplete()
        {
            base.OnHideComplete();

            AsyncTaskChain hideTasks = new AsyncTaskChain();

            hideTasks.AddTask(new HandleCRMTask("map_sale"));
            hideTasks.AddTask(new HandleCRMTask("map_ready"));

            // The end-of-content task is added only when the level shown equals the maximum level,
            // not for any level above it.
            if (newLevel == PlayerModel.Instance.MaxLevel)
            {
                hideTasks.AddTask(new HandleCRMTask("end_of_content"));
            }

            // Tasks are added in order and the chain is started once, after all of them are
            // queued.
            hideTasks.StartTask();
        }

        public void UpdateView()
        {
            rewardsView.UpdateView();
            unlocksView.UpdateView();
        }

        public override void HandleBackButton()
        {
            // Back acts only while the done button could be pressed; because OnButtonClick
            // disables the button, repeated back presses after the first one do nothing.
            if (this.Showing && doneButton.gameObject.activeInHierarchy && doneButton.isEnabled)
            {
                OnButtonClick();
            }
        }

        public void OnButtonClick()
        {
            if (claimedRewards != null)
            {
                var nouiPanel = GetComponent<UIPanel>();
                // Effects use one depth above this popup's panel so they draw over it.
                int bonusDepth = nouiPanel.depth;
                var targetLocation = Vector3.zero;
                foreach (var claimed in claimedRewards)
                {
                    LootManager.CreateTweeningLootDoober(claimed.Context, claimed.Loot.ItemId, claimed.Loot.Count, targetLocation, bonusDepth + 1);
                }
            }

            // Disabling the button here is what makes HandleBackButton ignore later back presses.
            doneButton.isEnabled = false;

            if (ctaCallback != null)
            {
                ctaCallback(this);
            }

            FPSTracker.Enable(false);
            TrackGameStats();

            Hide();
        }

        private void TrackGameStats()
        {
            // This reports the player's current level from the model, not the newLevel value read
            // from the properties.
            var track = new Kitty.Analytics.GameStatsTracking(
                PlayerModel.Instance.Level,
                FPSTracker.MinFps,
                FPSTracker.MaxFps,
                FPSTracker.AvgFps);
            AnalyticsManager.TrackEvent(track);
        }

        /// <summary>
        /// A veil click behaves exactly like pressing done.
        /// </summary>
        protected override void OnVeilClicked()
        {
            OnButtonClick();
        }

        protected override bool ShowForegroundUI
        {
            get { return false; }
        }

        protected override bool ShowVeil
        {
            get { return true; }
        }
    }
}
