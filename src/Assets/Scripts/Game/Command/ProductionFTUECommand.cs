/*
 * Runs a tutorial step that guides the player into queuing one good in a chosen production
 * building. Start reads the building, drag asset and optional good, dialog and delay settings from
 * the command data, loads a drag hint prefab asynchronously and then either locks down a
 * production or animal production menu that is already open, or pushes the building's manage
 * action so its menu opens. Two global events drive the rest: PRODUCTION_MENU_QUEUE_INITIALIZED
 * restricts a menu that opens later, and PRODUCTION_MENU_QUEUE_SUCCESS pauses the hint and
 * schedules Complete after the configured delay. Complete releases the asset and view,
 * unsubscribes, and gives input and colliders back to the owning action.
 */
using Kitty.GameStates.World.Actions;
using Kitty.Managers;
using UnityEngine;
using Core;
using gs.data;
using Core.AssetManager;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.UI;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.GameStates.World.Buildings;

namespace Kitty.Command
{
    public class ProductionFTUECommand : BaseCommand, IEventHandler
    {
        public const string DRAG_ASSET_ID_KEY = "drag-asset-id";
        public const string GOOD_ID_KEY = "good-id";
        public const string OPEN_MENU_KEY = "open-building-menu";
        public const string CONTINUE_DELAY_KEY = "continue-delay";

        protected string buildingId;
        protected string dragAssetId;
        protected string dialogId;
        protected string dialogAnchoring;
        protected string goodId;
        protected float continueDelay;

        /// <summary>
        /// Set in Start and cleared in Complete; DragViewLoaded checks it, so a load that finishes
        /// after Complete does not create a view.
        /// </summary>
        AssetLoadProxy ftueDragLoadProxy;
        FTUEDragView ftueDragView;

        /// <summary>
        /// building is resolved in Start, buildingMenu is the menu being restricted and can be
        /// replaced by the INITIALIZED event, and buildingAction is only set when Start pushes the
        /// manage action itself.
        /// </summary>
        BaseBuilding building;
        BaseBuildingMenu buildingMenu;
        ManageBuildingAction buildingAction;

        public ProductionFTUECommand()
        {
            
        }

        public override void Start()
        {
            // Input on the owning action stays off for the whole step; Complete turns it back on.
            action.HandlesInput = false;

            // Building id and drag asset id are both required; if either is missing, the command
            // logs an error and ends at once.
            if (!gs.data.Data.Has<string>(this.data, BUILDING_ID_KEY))
            {
                logger.Error("Missing building id");
                Complete();
                return;
            }

            if (!gs.data.Data.Has<string>(this.data, DRAG_ASSET_ID_KEY))
            {
                logger.Error("{Missing Drag Asset ID Key");
                Complete();
                return;
            }

            buildingId = gs.data.Data.Get<string>(data, BUILDING_ID_KEY);
            dragAssetId = gs.data.Data.Get<string>(data, DRAG_ASSET_ID_KEY);
            // These values are optional. goodId picks the one draggable menu item and the icon
            // shown by the drag hint.
            goodId = gs.data.Data.Opt<string>(data, GOOD_ID_KEY);
            dialogId = gs.data.Data.Opt<string>(data, DIALOG_ID_KEY);
            dialogAnchoring = gs.data.Data.Opt<string>(Data, DIALOG_ANCHORING_KEY);

            // Seconds passed to DelayedCallController after a successful queue before the command
            // completes.
            continueDelay = gs.data.Data.Opt<float>(data, CONTINUE_DELAY_KEY);

            building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("{0} is not a production buildling in the world", buildingId);
                Complete();
                return;
            }

            // The hint asset loads while the menu handling below runs; DragViewLoaded creates the
            // view when the asset arrives.
            ftueDragLoadProxy = AssetManager.Instance.LoadAssetAsync(dragAssetId, DragViewLoaded);

            // An already open production or animal production menu is locked down now. Otherwise,
            // when OPEN_MENU_KEY is true, the building's manage action is pushed with its input
            // off, and its menu is handled once PRODUCTION_MENU_QUEUE_INITIALIZED names it.
            if (action.Owner.ActionStateMachine.CurrentState is ManageProductionBuildingAction)
            {
                buildingMenu = WorldUI.Instance.ProductionBuildingMenu;
                HandleBuildingMenu();
            }
            else if (action.Owner.ActionStateMachine.CurrentState is ManageAnimalProductionBuildingAction)
            {
                buildingMenu = WorldUI.Instance.AnimalProductionBuildingMenu;
                HandleBuildingMenu();
            }
            else if (gs.data.Data.Opt<bool>(data, OPEN_MENU_KEY))
            {
                buildingAction = action.GetManageBuildingAction(building);
                buildingAction.HandlesInput = false;

                action.Owner.ActionStateMachine.PushState(buildingAction, new PropertyContainer() { { "building", building } });
            }

            // Both subscriptions are removed again in Complete.
            GlobalEventDispatcher.Subscribe("PRODUCTION_MENU_QUEUE_SUCCESS", this);
            GlobalEventDispatcher.Subscribe("PRODUCTION_MENU_QUEUE_INITIALIZED", this);
        }

        void DragViewLoaded(AssetLoadProxy loadProxy)
        {
            if (ftueDragLoadProxy != null)
            {
                // The view goes under the UI root without keeping its world position. It is then
                // given the good's icon, the dialog settings and two event name lists:
                // PRODUCTION_MENU_DRAG_BEGIN and PRODUCTION_MENU_QUEUE_FAILURE.
                ftueDragView = AssetManager.Instance.Instantiate<GameObject>(dragAssetId).GetComponent<FTUEDragView>();
                ftueDragView.transform.SetParent(KittyGameStateController.Instance.UIRootTransform, false);
                ftueDragView.Init(ItemManager.GetIconAssetKey(goodId), dialogId, dialogAnchoring, new[] { "PRODUCTION_MENU_DRAG_BEGIN" }, new[] { "PRODUCTION_MENU_QUEUE_FAILURE" });
            }
        }

        public override void Complete()
        {
            base.Complete();
            
            building = null;
            buildingMenu = null;
            buildingAction = null;

            // The drag asset is unloaded by its load id. Clearing the field also stops a pending
            // DragViewLoaded from instantiating the view.
            if (ftueDragLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(ftueDragLoadProxy.LoadId);
                ftueDragLoadProxy = null;
            }

            if (ftueDragView != null)
            {
                // Dispose runs before the GameObject is destroyed.
                ftueDragView.Dispose();
                UnityEngine.Object.Destroy(ftueDragView.gameObject);
                ftueDragView = null;
            }

            GlobalEventDispatcher.Unsubscribe("PRODUCTION_MENU_QUEUE_INITIALIZED", this);
            GlobalEventDispatcher.Unsubscribe("PRODUCTION_MENU_QUEUE_SUCCESS", this);

            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
                action.HandlesInput = true;

                // If a manage building action is still on top of the owner's state machine,
                // completing it closes its menu. This covers both an action pushed in Start and
                // one that was open when the step began.
                if (action.Owner.ActionStateMachine.CurrentState != action)
                {
                    action.Owner.ActionStateMachine.CurrentState.Complete();
                }
            }
        }

        void HandleBuildingMenu()
        {
            // All world colliders on the owning action are turned off first, and then only the
            // menu items the player is meant to touch are re-enabled.
            action.DisableAllColliders();

            if (buildingMenu != null)
            {
                ((BaseAction)action.Owner.ActionStateMachine.CurrentState).HandlesInput = false;

                if (buildingMenu is ProductionBuildingMenu)
                {
                    ProductionBuildingMenu productionBuildingMenu = (ProductionBuildingMenu)(buildingMenu);
                    ProductionBuildingMenuGoodItem[] goodItems = productionBuildingMenu.GetGoodItems();
                    if (goodItems != null)
                    {
                        // Every good item gets its collider back, but only the one matching goodId
                        // stays interactable and scales on touch. For example, with goods A, B and
                        // C and goodId B, items A and C still receive raycasts but cannot be
                        // dragged.
                        foreach (ProductionBuildingMenuGoodItem item in goodItems)
                        {
                            item.GetComponent<Collider>().enabled = true;

                            if (productionBuildingMenu.GetGoodItem(goodId) != item)
                            {
                                item.DragDropItem.interactable = false;
                                item.DragDropItem.scaleUpOnTouch = false;
                            }
                        }
                    }
                }
                else if (buildingMenu is AnimalProductionBuildingMenu)
                {
                    AnimalProductionBuildingMenu animalProductionBuildingMenu = (AnimalProductionBuildingMenu)(buildingMenu);

                    // An animal menu has a single ingredient item, so only that item's collider is
                    // enabled.
                    animalProductionBuildingMenu.IngredientItem.GetComponentInChildren<Collider>().enabled = true;
                }
            }
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "PRODUCTION_MENU_QUEUE_INITIALIZED":
                {
                    // The event carries the menu that just opened. It is kept only if it belongs
                    // to this command's building; a menu for another building is ignored and
                    // buildingMenu is cleared.
                    buildingMenu = (BaseBuildingMenu)eventData;

                    if (buildingMenu != null && buildingMenu.BaseBuilding == building)
                    {
                        HandleBuildingMenu();
                    }
                    else
                    {
                        buildingMenu = null;
                    }

                    break;
                }
                case "PRODUCTION_MENU_QUEUE_SUCCESS":
                {
                    // After a successful queue, the hint pauses and the queued item's collider is
                    // turned off; for an animal menu, the drag is cancelled first. All world
                    // colliders are disabled again, so the player cannot act until Complete runs
                    // after continueDelay seconds.
                    ftueDragView.Pause();

                    if (buildingMenu is ProductionBuildingMenu)
                    {
                        ProductionBuildingMenuGoodItem item = ((ProductionBuildingMenu)(buildingMenu)).GetGoodItem(goodId);
                        if (item != null)
                        {
                            item.GetComponentInChildren<Collider>().enabled = false;
                        }
                    }
                    else if (buildingMenu is AnimalProductionBuildingMenu)
                    {
                        ((AnimalProductionBuildingMenu)buildingMenu).CancelDrag();
                        ((AnimalProductionBuildingMenu)buildingMenu).IngredientItem.GetComponentInChildren<Collider>().enabled = false;
                    }

                    action.DisableAllColliders();

                    Core.DelayedCallController.DelayCall(continueDelay, () => { Complete(); });

                    break;
                }
            }
        }
    }
}
