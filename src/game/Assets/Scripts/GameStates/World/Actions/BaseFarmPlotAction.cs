/*
 * Shared base for the farm-plot actions. On entry it reads the selected plot and its visual from
 * the state data. On exit it clears the highlight on every plot of that plot's farm building. A
 * world click raycasts for a farm plot: a hit stores the plot in the state data and switches to a
 * ManageFarmPlotAction, and a miss completes the action. A drag starts a camera-drag state
 * instead. Subclasses open the farm menu with CreateFarmBuildingMenu, which needs selectedFarmPlot
 * to be set by OnEnter first, and close it with DestroyFarmBuildingMenu or Dispose.
 */
namespace Kitty.GameStates.World.Actions
{
    using Core;
    using Core.AssetManager;
    using GameStates.World.Buildings;
    using Kitty.NGUI;
    using System;
    using UnityEngine;

    public class BaseFarmPlotAction : BaseAction
    {
        protected FarmPlot selectedFarmPlot;
        protected FarmPlotVisual selectedFarmPlotVisual;
        protected int farmPlotLayerMask;
        protected FarmBuildingMenu farmBuildingMenu;

        /// <summary>
        /// Turns off placeable and building selection and turns on world drags and quest production
        /// swaps; TryHandleDragBegin reads handlesWorldDrag.
        /// </summary>
        public BaseFarmPlotAction() : base()
        {
            handlesPlaceableSelection = false;
            handlesBuildingSelection = false;
            handlesWorldDrag = true;
            handlesQuestProductionSwap = true;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // These are the same keys the click handler writes before it switches to
            // ManageFarmPlotAction.
            selectedFarmPlot = stateData.Get<FarmPlot>("farmPlot");
            selectedFarmPlotVisual = stateData.Get<FarmPlotVisual>("farmPlotVisual");
        }

        public override void OnExit()
        {
            base.OnExit();
            // Needs selectedFarmPlot to be set. It clears the highlight on every plot of the
            // building, not just the selected one.
            foreach (FarmPlot farmPlot in selectedFarmPlot.Owner.FarmPlots)
            {
                farmPlot.Clicked(false);
            }
        }

        public override void Dispose()
        {
            if (farmBuildingMenu != null)
            {
                // The field is cleared before disposal, so a later Dispose or
                // DestroyFarmBuildingMenu finds no menu. Unlike DestroyFarmBuildingMenu, the menu
                // is destroyed at once, with no Hide.
                FarmBuildingMenu farmBuildingMenuProxy = farmBuildingMenu;
                farmBuildingMenu = null;
                farmBuildingMenuProxy.Dispose();
                UnityEngine.Object.Destroy(farmBuildingMenuProxy.gameObject);
            }
            base.Dispose();
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            // When input is off, the base handler is skipped as well.
            if (!handlesInput)
            {
                return;
            }

            base.OnInputEvent(inputEvent, inputEventInfo);
            switch (inputEvent)
            {
                case InputEvents.Clicked:
                    FarmPlotVisual visual = null;
                    FarmPlot targetFarmPlot = ManageFarmBuildingAction.GetRaycastedFarmPlot(inputEventInfo.Position, out visual);
                    if (targetFarmPlot != null)
                    {
                        if (selectedFarmPlot != null)
                        {
                            // A click on a plot of a different building moves the camera to that
                            // building.
                            if (targetFarmPlot.Owner != selectedFarmPlot.Owner)
                            {
                                var building = targetFarmPlot.Owner;
                                WorldCamera.ActiveInstance.FocusOnTarget(building.transform.position);
                            }
                        }

                        // The shared stateData is overwritten and handed to the new action, so it
                        // can read the clicked plot back.
                        stateData["farmPlot"] = targetFarmPlot;
                        stateData["farmPlotVisual"] = visual;
                        HandleChangeAction(new ManageFarmPlotAction(), stateData);
                    }
                    else
                    {
                        // A click that hits no plot ends the action.
                        Complete();
                    }
                    break;
            }
        }

        public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
        {
            if (handlesWorldDrag)
            {
                // The camera drag is anchored at the touch position, with a zero camera anchor.
                PropertyContainer propertyContainer = new PropertyContainer();
                propertyContainer.Add("inputAnchor", inputEventInfo.Position);
                propertyContainer.Add("cameraAnchor", Vector3.zero);
                stateMachine.ChangeState(new DragCameraAction(inputEventInfo), propertyContainer, false);
                return true;
            }
            return base.TryHandleDragBegin(inputEventInfo);
        }

        protected void CreateFarmBuildingMenu(string farmingState)
        {
            // Any existing menu is closed first, so this action holds at most one menu.
            DestroyFarmBuildingMenu();

            farmBuildingMenu = AssetManager.Instance.Instantiate<GameObject>("FarmBuildingUI").GetComponent<FarmBuildingMenu>();
            farmBuildingMenu.transform.SetParent(WorldUI.Instance.transform, false);
            // farmingState comes from the subclass, for example "Harvesting" or "Planting".
            farmBuildingMenu.Init(selectedFarmPlot.Owner, farmingState);
            GlobalEventDispatcher.DispatchEvent("FARM_MENU_OPENED");
        }

        protected void DestroyFarmBuildingMenu()
        {
            // The CLOSING and CLOSED events are sent even when no menu exists.
            GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSING");
            if (farmBuildingMenu != null)
            {
                FarmBuildingMenu menuProxy = farmBuildingMenu;
                // The menu is detached and the field cleared right away, but the GameObject is
                // destroyed only in Hide's callback, so a new menu can be created while the old
                // one hides.
                menuProxy.transform.SetParent(null);
                farmBuildingMenu = null;
                menuProxy.Hide(() =>
                {
                    UnityEngine.Object.Destroy(menuProxy.gameObject);
                });
            }
            GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSED");
        }

        public void SelectPlot(FarmPlot plot)
        {
            // A null plot is ignored. Otherwise the previous plot is unhighlighted and the new
            // plot and its visual become the selection.
            if (plot != null)
            {
                if (selectedFarmPlot != null)
                {
                    selectedFarmPlot.Clicked(false);
                }

                selectedFarmPlot = plot;
                selectedFarmPlotVisual = plot.Visual;
                selectedFarmPlot.Clicked(true);
            }
        }

        public override bool HandleBackButton()
        {
            // The back button is consumed only while input is handled; returning false leaves it
            // to other handlers.
            if (handlesInput)
            {
                Complete();
                return true;
            }
            return false;
        }
    }
}
