/*
 * The reward popup for a claimed prize-track checkpoint. Init reads the checkpoint index,
 * definition, grand-prize flag and delta contexts from Properties, picks a visual state and fills
 * the prize icons from the definition's items. Closing plays a sound, then spawns a loot doober
 * for each icon paired by index with a delta context before the base close runs.
 */
namespace Kitty.Shindigs.Custom.Christmas2017.UI {
    using gs.data;
    using gs.log;
    using Kitty.Analytics;
    using Kitty.DataModel;
    using Kitty.Managers;
    using Kitty.Orders.Types;
    using Kitty.Shindigs.Common.Orders;
    using Kitty.Shindigs.Common.PrizeTrack;
    using Kitty.UI;
    using Kitty.UI.Items;
    using Kitty.UI.State;
    using Kitty.Utils;

    using System;

    using UnityEngine;

    public class PrizeTrackRewardMenu : BaseMenu {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PrizeTrackRewardMenu>();

        public const string ASSET_ID = "Event_Christmas17_Popup_Prize";
        public const string PRIZE_CHECKPOINT_INDEX_ID = "prize-checkpoint-index";
        public const string PRIZE_CHECKPOINT_DEF_ID = "prize-checkpoint-def";
        public const string IS_GRAND_PRIZE_ID = "is-grand-prize";
        public const string DELTA_CONTEXTS_ID = "delta-contexts";

        /// <summary>
        /// Filled with the 1-based checkpoint index: index 0 gives "Prize01", and index 9 gives
        /// "Prize010".
        /// </summary>
        private const String STATE_PRIZE_FORMAT = "Prize0{0}";
        private const String STATE_GRANDPRIZE = "GrandPrize";

        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private ItemIcon[] prizeItems;

        private Boolean isGrandPrize;
        private IDeltaContext[] deltaContexts;
        private PrizeCheckpointDef checkpointDef;

        public PrizeTrackRewardMenu() {
            // Deliberately left blank.
        }

        /// <summary>
        /// A missing Properties object or checkpoint definition returns early, leaving the state
        /// and icons as they were.
        /// </summary>
        public override void Init(Action onClosedCallback) {
            base.Init(onClosedCallback);

            if (this.Properties == null) {
                PrizeTrackRewardMenu.logger.Error("Could not locate Properties object!");
                return;
            }

            this.checkpointDef = Data.Opt<PrizeCheckpointDef>(this.Properties, PRIZE_CHECKPOINT_DEF_ID, null);
            if (this.checkpointDef == null) {
                PrizeTrackRewardMenu.logger.Error("Could not locate PrizeCheckpointDef at path '{0}'!", PRIZE_CHECKPOINT_DEF_ID);
                return;
            }

            // Stored index is zero-based; the state names are one-based.
            var index = Data.Opt<Int32>(this.Properties, PRIZE_CHECKPOINT_INDEX_ID, 0) + 1;
            this.isGrandPrize = Data.Opt<bool>(this.Properties, IS_GRAND_PRIZE_ID, false);
            this.deltaContexts = Data.Opt<IDeltaContext[]>(this.Properties, DELTA_CONTEXTS_ID, null);

            var stateName = !this.isGrandPrize ? String.Format(PrizeTrackRewardMenu.STATE_PRIZE_FORMAT, index) : PrizeTrackRewardMenu.STATE_GRANDPRIZE;
            if (this.stateController.HasState(stateName)) {
                this.stateController.ChangeState(stateName);
            } else {
                logger.Error("Could not locate state with id {0}!", stateName);
                this.stateController.ChangeState(PrizeTrackRewardMenu.STATE_GRANDPRIZE);
            }

            // Bounded by both lengths; icons beyond the definition's item count keep their
            // previous values.
            for (int i = 0; i < this.prizeItems.Length && i < this.checkpointDef.PrizeTrackItemDefs.Length; ++i) {
                this.prizeItems[i].ItemId = this.checkpointDef.PrizeTrackItemDefs[i].ItemId;
                this.prizeItems[i].Quantity = this.checkpointDef.PrizeTrackItemDefs[i].Quantity;
            }
        }

        public override void OnCloseButtonPressed() {
            AudioManager.PlayShindigAudio("christmas2017", "sfx_prize_earned");

            // Rewards are spawned before the base close runs.
            this.ApplyRewards();

            base.OnCloseButtonPressed();
        }

        private void ApplyRewards() {
            if (this.deltaContexts != null) {
                // Icons and delta contexts are paired by index up to the shorter array; a null on
                // either side skips that pair. Each doober starts at its icon's position with the
                // icon's item and quantity.
                for (int i = 0; i < this.prizeItems.Length && i < this.deltaContexts.Length; ++i) {
                    var iconVH = this.prizeItems[i];
                    var deltaContext = this.deltaContexts[i];
                    if (iconVH != null && deltaContext != null) {
                        LootManager.CreateTweeningLootDoober(deltaContext, iconVH.ItemId, iconVH.Quantity, iconVH.transform.position);
                    }
                }
            }
        }
    }
}
