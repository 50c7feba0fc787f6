/*
 * Drives one order-set row of the timed-orders panel. Init stores the order set model, finds its
 * UIStateController and lockbox widget, and hooks tooltip receivers under a child named
 * NextIconsLayoutGroup. UpdateView picks a visual state from the overall timed-order state and
 * this set's own state, then sets up the lockbox reward. Every state change raises
 * UIStateChangedEvent so the parent can lay itself out again, and entering NextOrder fills the
 * requirement icons from the cargo list. Dispose removes only the tooltip handlers added in Init.
 */
using System;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class TimedOrdersWorldMenuUIEntry : MonoBehaviour
    {
        public const string UI_STATE_CURRENT_ORDER = "CurrentOrder";
        public const string UI_STATE_NEXT_ORDER = "NextOrder";
        public const string UI_STATE_COMPLETE = "Complete";
        public const string UI_STATE_COOLDOWN = "OnCooldown";

        private const string NEXT_ICONS_LAYOUT_GROUP = "NextIconsLayoutGroup";

        [SerializeField]
        private UIAsyncTexture[] requirementIcons = null;

        [SerializeField]
        private GameObject requirementIconsTooltipContainer = null;

        private TimedOrdersOrderSetModel orderSetModel;

        private UIStateController uiStateController;
        private LockboxWidget lockboxWidget;

        private TooltipReceiver[] tooltips;

        /// <summary>
        /// Raised after every state change, including the ones made inside Init, so a listener
        /// added after Init misses those first changes.
        /// </summary>
        public Action UIStateChangedEvent;


        public void Init(TimedOrdersOrderSetModel orderSetModel)
        {
            this.orderSetModel = orderSetModel;

            uiStateController = GetComponent<UIStateController>();

            lockboxWidget = GetComponentInChildren<LockboxWidget>(true);
            lockboxWidget.TooltipShowSide = TooltipManager.TooltipShowSide.RIGHT;

            var nextIconsLayoutGroup = TransformUtils.FindTransformWithName(transform,
                                                                            NEXT_ICONS_LAYOUT_GROUP,
                                                                            true);
            // The layout group is optional; without it tooltips stays null, which Dispose checks
            // for.
            if (nextIconsLayoutGroup != null)
            {
                tooltips = nextIconsLayoutGroup.GetComponentsInChildren<TooltipReceiver>(true);
                foreach (var tooltip in tooltips)
                {
                    tooltip.ShowTooltipEvent += OnShowTooltip;
                }
            }

            UpdateView();
        }

        public void Dispose()
        {
            if (tooltips != null)
            {
                foreach (var tooltip in tooltips)
                {
                    tooltip.ShowTooltipEvent -= OnShowTooltip;
                }
            }
        }

        private void UpdateView()
        {
            // The overall model state is checked first: in READY or COOLDOWN every row shows
            // OnCooldown whatever its own order-set state.
            if (orderSetModel.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY ||
                orderSetModel.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                ChangeUIState(UI_STATE_COOLDOWN);
            }
            else if (orderSetModel.OrderSetState == TimedOrdersOrderSetModel.States.WaitingToLoad)
            {
                // A waiting set with no previous set gets no state change here and keeps whatever
                // state its controller already had.
                if (orderSetModel.TimedOrdersModel.GetPreviousOrderSetModel(orderSetModel) != null)
                {
                    ChangeUIState(UI_STATE_NEXT_ORDER);
                }
            }
            else if (orderSetModel.OrderSetState == TimedOrdersOrderSetModel.States.Loading)
            {
                ChangeUIState(UI_STATE_CURRENT_ORDER);
            }
            else
            {
                ChangeUIState(UI_STATE_COMPLETE);
            }

            // The lockbox is set up again on every view update, including each time the
            // OrderSetModel property is assigned.
            lockboxWidget.Init(orderSetModel.RewardId, "UNCOLLECTABLE");
        }

        public void ChangeUIState(string newState)
        {
            uiStateController.ChangeState(newState);

            if (UIStateChangedEvent != null)
            {
                UIStateChangedEvent();
            }

            // Icons are filled after the event, so a listener that repositions the layout runs
            // before the icon textures are requested.
            if (newState == UI_STATE_NEXT_ORDER)
            {
                SetRequirementIcons();
            }
        }

        private void SetRequirementIcons()
        {
            // Cargo i goes to icon i, so there must be at least as many icons as cargo models;
            // icons past the cargo count are left as they were, and cargo with no item definition
            // leaves its icon unchanged.
            for (var i = 0; i < orderSetModel.CargoModels.Count; i++)
            {
                var cargo = orderSetModel.CargoModels[i];
                var itemDef = ItemManager.GetItemDef<ItemDef>(cargo.RequiredGoodId);
                if (itemDef != null)
                {
                    requirementIcons[i].SetTextureAssetId(itemDef.IconAssetId);
                }
            }
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            var index = -1;
            // Finds which requirement icon was hovered by comparing GameObjects; the match gives
            // the cargo index.
            for (var i = 0; i < requirementIcons.Length; i++)
            {
                if (requirementIcons[i].gameObject == tooltipTarget)
                {
                    index = i;
                    break;
                }
            }

            // A target that is not an icon, or an icon with no cargo behind it, shows no tooltip:
            // with 2 cargo models the third icon gives index 2 and returns.
            if (index == -1 || index >= orderSetModel.CargoModels.Count)
            {
                return;
            }

            var cargo = orderSetModel.CargoModels[index];
            var itemDef = ItemManager.GetItemDef<ItemDef>(cargo.RequiredGoodId);
            if (itemDef != null)
            {
                var data = LootManager.GetTooltipDataForLoot(itemDef.Id);

                TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY,
                                            TooltipManager.TooltipShowSide.RIGHT, tooltipTarget.transform, data);
            }
        }

        public TimedOrdersOrderSetModel OrderSetModel
        {
            get
            {
                return orderSetModel;
            }
            set
            {
                orderSetModel = value;
                // Setting the model always refreshes the view and the lockbox, even when the same
                // model is assigned again.
                UpdateView();
            }
        }

        /// <summary>
        /// The requirement tooltip container stays visible only while the info button is held;
        /// releasing or dragging off hides it.
        /// </summary>
        public void HandleOnPressShipmentInfoButton()
        {
            requirementIconsTooltipContainer.SetActive(true);
        }

        public void HandleOnReleaseShipmentInfoButton()
        {
            requirementIconsTooltipContainer.SetActive(false);
        }

        public void HandleOnDragOutShipmentInfoButton()
        {
            requirementIconsTooltipContainer.SetActive(false);
        }
    }
}
