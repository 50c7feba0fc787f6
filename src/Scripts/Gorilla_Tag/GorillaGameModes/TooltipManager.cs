/*
 * Static manager that keeps one preloaded instance per tooltip type and shows at most one tooltip
 * at a time. LoadView must run first: it instantiates every asset in TooltipTypeToAssetIdMap under
 * the overlay container, leaves each one inactive, and hooks input so that any touch end hides the
 * active tooltip. ShowTooltip adds the target and side to the caller's data and activates the
 * instance through Init, Preshow and Show. The tooltip's hidden event then calls
 * DeactivateActiveTooltip, which disposes the instance and deactivates it for reuse.
 */
using System;
using System.Collections.Generic;
using Core;
using Kitty.GameStates;
using Kitty.UI;
using Kitty.UI.Tooltips;
using UnityEngine;

namespace Kitty.Managers
{
    public class TooltipManager
    {
        // how many pixels to keep away from the screen edges
        public static float ScreenEdgeBuffer = 10f;

        public enum TooltipShowSide
        {
            TOP,
            BOTTOM,
            LEFT,
            RIGHT
        }

        public enum TooltipType
        {
            // IMPORTANT NOTE: The associated key in TooltipTypeToAssetIdMap needs to be updated when 
            // a value here changes!
            HEADER_BODY,
            BODY,
            RECIPE,
            BUILDING_SHOP_ITEM,
            ICON_GRID,
            HARVESTABLE,
            ANIMAL_PRODUCTION_BUILDING,
            HARD_CURRENCY_SPEND_CONFIRM,
            CLAN_COMP_TASK_PREVIEW,
            NONE
        }

        /// <summary>
        /// NONE has no entry, so it never gets an instance and ShowTooltip ignores it.
        /// </summary>
        public static Dictionary<TooltipType, string> TooltipTypeToAssetIdMap = new Dictionary<TooltipType, string>()
        {
            { TooltipType.HEADER_BODY, 					"HeaderBodyTooltip" },
            { TooltipType.BODY,							"BodyTooltip" },
            { TooltipType.RECIPE, 						"RecipeTooltip" },
            { TooltipType.BUILDING_SHOP_ITEM, 			"BuildingShopItemTooltip" },
            { TooltipType.ICON_GRID, 					"IconGridTooltip" },
            { TooltipType.HARVESTABLE, 					"HarvestableToolTip" },
            { TooltipType.ANIMAL_PRODUCTION_BUILDING, 	"AnimalProductionBuildingTooltip" },
            { TooltipType.HARD_CURRENCY_SPEND_CONFIRM, 	"HCSpendConfirmationTooltip" },
            { TooltipType.CLAN_COMP_TASK_PREVIEW, 		"NextTasksTooltip" }
        };

        /// <summary>
        /// Filled by LoadView and cleared by UnloadView; before LoadView, ShowTooltip returns
        /// without showing anything.
        /// </summary>
        private static Dictionary<TooltipType, BaseTooltip> tooltipTypeToAssetMap = new Dictionary<TooltipType, BaseTooltip>();

        private static BaseTooltip activeTooltip = null;
        /// <summary>
        /// True from a successful ActivateTooltip until DeactivateActiveTooltip runs.
        /// </summary>
        private static bool toolTipIsActivated = false;


        // For holding data for a new tooltip based on the HiddenAndNewTooltipToShow event handler
        private static PropertyContainer upcomingTooltipData;
        private static TooltipManager.TooltipType upcomingTooltipType;


        public static BaseTooltip ActiveTooltip
        {
            get { return activeTooltip; }
        }

        public static void LoadView()
        { 
            InputManager.InputEvent += OnInputEvent;

            foreach (var tooltipAssetMapping in TooltipTypeToAssetIdMap)
            {
                BaseTooltip tooltip = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(tooltipAssetMapping.Value).GetComponent<BaseTooltip>();
                // Passing false keeps the prefab's local transform under the overlay container.
                tooltip.transform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);
                tooltip.gameObject.SetActive(false);
                tooltipTypeToAssetMap[tooltipAssetMapping.Key] = tooltip;
            }
        }

        public static void UnloadView()
        {
            foreach (var tooltip in tooltipTypeToAssetMap.Values)
            {
                DestroyTooltip(tooltip);
            }

            tooltipTypeToAssetMap.Clear();

            InputManager.InputEvent -= OnInputEvent;
        }

        public static void ShowTooltip(TooltipType tooltipType, TooltipShowSide tooltipShowSide, Transform targetTransform, PropertyContainer data)
        {
            if (data == null)
                return;

            if (!tooltipTypeToAssetMap.ContainsKey(tooltipType))
                return;

            // Base Hide raises the hidden event at once, so activeTooltip is already null
            // afterwards. A tooltip with an out-transition stays active until that transition
            // ends, which selects the deferred branch below.
            if (activeTooltip != null)
            {
                HideTooltip();
            }

            upcomingTooltipData				= data;
            // These keys are read back by BaseTooltip.ValidateAndCacheData. The caller's own
            // container is extended rather than copied.
            upcomingTooltipData.Add("targetTransform", targetTransform);
            upcomingTooltipData.Add("showSide", tooltipShowSide);
            upcomingTooltipType 			= tooltipType;

            if (toolTipIsActivated)
            {
                if (activeTooltip != null)
                {
                    // The new tooltip waits for the old one's hidden event. OnTooltipHidden was
                    // subscribed first, so it deactivates the old tooltip, then this handler
                    // activates the queued one.
                    activeTooltip.TooltipHiddenEvent += OnActivatedTooltipHiddenAndNewTooltipToShow;
                }
                else
                {
                    ActivateTooltip(tooltipTypeToAssetMap[upcomingTooltipType], upcomingTooltipData);
                }
            }
            else
            {
                ActivateTooltip(tooltipTypeToAssetMap[upcomingTooltipType], upcomingTooltipData);
            }
        }

        private static void OnActivatedTooltipHiddenAndNewTooltipToShow()
        {
            if (activeTooltip != null)
            {
                activeTooltip.TooltipHiddenEvent -= OnActivatedTooltipHiddenAndNewTooltipToShow;
            }

            if (upcomingTooltipData != null)
            {
                ActivateTooltip(tooltipTypeToAssetMap[upcomingTooltipType], upcomingTooltipData);
            }
        } 

        public static void SetActiveTooltipTarget(Transform targetTransform)
        {
            if (activeTooltip == null)
                return;

            activeTooltip.TargetTransform = targetTransform;
        }

        public static void HideTooltip()
        {
            if (activeTooltip != null)
            {
                activeTooltip.Hide();
            }
        }

        private static void OnTooltipHidden()
        {
            DeactivateActiveTooltip();
        }

        private static void ActivateTooltip(BaseTooltip tooltip, PropertyContainer data)
        {
            activeTooltip = tooltip;
            // If validation fails, for example because the target or callback is missing, the
            // instance is disposed and deactivated and nothing is shown.
            if (!activeTooltip.Init(data))
            {
                DeactivateActiveTooltip();
                return;
            }
            tooltip.gameObject.SetActive(true);
            // Subscribed only after Init succeeds, so a failed Init never leaves a handler
            // attached.
            activeTooltip.TooltipHiddenEvent += OnTooltipHidden;
            activeTooltip.Preshow();
            activeTooltip.Show();

            toolTipIsActivated = true;
        }

        private static void DeactivateActiveTooltip()
        {
            // Both handlers are removed because instances are reused for later shows of the same
            // type.
            activeTooltip.TooltipHiddenEvent -= OnTooltipHidden;
            activeTooltip.TooltipHiddenEvent -= OnActivatedTooltipHiddenAndNewTooltipToShow;
            activeTooltip.Dispose();
            activeTooltip.gameObject.SetActive(false);
            activeTooltip = null;

            toolTipIsActivated = false;
        }

        private static void DestroyTooltip(BaseTooltip tooltip)
        {
            if (tooltip != null)
            {
                tooltip.TooltipHiddenEvent -= OnTooltipHidden;
                tooltip.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(tooltip.gameObject);
            }
        }

        /// <summary>
        /// Any touch end, wherever it lands, hides the current tooltip.
        /// </summary>
        public static void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            if (inputEvent != InputEvents.TouchEnd)
                return;

            HideTooltip();
        }

        public static void ShowGemSpendConfirmTooltip(Transform targetTransform, TooltipShowSide showSide, Action confirmedCallback)
        {
            // The callback is stored under the key the confirmation tooltip validates; passing a
            // null callback makes Init fail, so no tooltip appears.
            var data = new PropertyContainer(new object[] {
                HardCurrencySpendConfirmationTooltip.CONFIRMED_CALLBACK_KEY, confirmedCallback
            });
            ShowTooltip(TooltipType.HARD_CURRENCY_SPEND_CONFIRM, showSide, targetTransform, data);
        }

        public static bool IsTooltipShowing()
        {
            // Still true while an out-transition plays, until the hidden event deactivates the
            // tooltip.
            return TooltipManager.activeTooltip != null;
        }
    }
}
