/*
 * Fills one checkpoint of the prize track: the currency needed to reach it and up to three prize
 * icons. The prize icons' layout state is chosen from the number of prizes. ChangeState switches
 * the checkpoint's overall look, for example to active or complete.
 */
using gs;
using System;

using TMPro;

using Kitty.Shindigs.Common.PrizeTrack;
using Kitty.UI.Items;
using Kitty.UI.State;


using UnityEngine;
using Logger = gs.log.Logger;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class PrizeTrackCheckpointVH : MonoBehaviour
    {
        //  Consts  ==========
        private static Logger logger = LoggerFactory.GetLogger<PrizeTrackCheckpointVH>();

        public const string STATE_ACTIVEPRIZE = "ActivePrize";
        public const string STATE_PRIZE = "Prize";
        public const string STATE_PRIZECOMPLETE = "PrizeComplete";
        private const string STATE_PRIZEITEM_FORMAT = "PrizeItemCount{0}";
        /// <summary>
        /// Caps the layout state name, because prize-count states exist only up to this number.
        /// </summary>
        private const int MAX_PRIZES = 3;

        //  Variables   ==========
        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private TextMeshPro prizeCurrencyText;
        [SerializeField]
        private ItemIcon[] prizeItems;
        [SerializeField]
        private UIStateController prizeItemStateController;

        

        #region Initialization
        
        public void Init(PrizeCheckpointDef def, PrizeCheckpointDef prevDef)
        {
            if (prevDef != null)
            {
                // The checkpoint shows only the step from the previous checkpoint; required
                // amounts of 300 then 500 display "200". The first checkpoint, with no previous
                // one, shows its full amount.
                var currencyRequirement = def.RequiredCurrencyAmount - prevDef.RequiredCurrencyAmount;
                prizeCurrencyText.text = currencyRequirement.ToString();
            }
            else
            {
                prizeCurrencyText.text = def.RequiredCurrencyAmount.ToString();
            }

            // Counts above the cap are clamped: five prizes pick "PrizeItemCount3", and two pick
            // "PrizeItemCount2". Zero prizes give "PrizeItemCount0".
            var prizeItemState = def.PrizeTrackItemDefs.Length <= MAX_PRIZES ? 
                String.Format(STATE_PRIZEITEM_FORMAT, def.PrizeTrackItemDefs.Length) : String.Format(STATE_PRIZEITEM_FORMAT, MAX_PRIZES);

            // With no prizes, no icon slots, or an unknown layout state, every icon is hidden and
            // a warning is logged instead of switching state.
            if (def.PrizeTrackItemDefs.Length == 0 || prizeItems.Length == 0 || 
                !prizeItemStateController.HasState(prizeItemState))
            {
                foreach (var itemIcon in prizeItems)
                {
                    itemIcon.gameObject.SetActive(false);
                }

                logger.Warn("Prize Item list is empty or the state name '{0}' is invalid", prizeItemState);
            }
            else
            {
                prizeItemStateController.ChangeState(prizeItemState);
            }

            // Bounded by both arrays, so prizes beyond the number of icons are dropped. Icons are
            // still filled even when they were hidden above.
            for (int i = 0; i < prizeItems.Length && i < def.PrizeTrackItemDefs.Length; ++i)
            {
                prizeItems[i].ItemId = def.PrizeTrackItemDefs[i].ItemId;
                prizeItems[i].Quantity = def.PrizeTrackItemDefs[i].Quantity;
            }
        }

        #endregion

        public void ChangeState(string newState)
        {
            // Skips both an already-active state and an unknown one. The same warning covers both
            // cases.
            if(stateController.CurrentStateName != newState && 
                stateController.HasState(newState))
            {
                stateController.ChangeState(newState);
            }
            else
            {
                logger.Warn("Could not change state to '{0}' because it doesn't exist or is already active.", newState);
            }
        }
    }
}
