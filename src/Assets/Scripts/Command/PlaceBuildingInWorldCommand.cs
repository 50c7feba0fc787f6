/*
 * Runs one guided step for placing a building bought from the shop, either interactively or
 * automatically. Start reads the shop item and building ids from the command data and narrows
 * clickable colliders to the shop button. HandleEvent then reacts to world events as the player
 * goes through shop, placement and construction: it narrows clicks to the chosen shop item, then
 * to the placed building. The command completes when the matching BUILDING_CONSTRUCTED event
 * arrives. AutoRun skips interaction: it creates the placeable, puts it on the first free grid
 * cell and confirms it. Complete unsubscribes every event that Start subscribed.
 */
using UnityEngine;
using System.Collections.Generic;
using gs.data;
using Kitty.GameStates.World;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.GameStates.World.Actions;
using Kitty.UI;

namespace Kitty.Command
{
    public class PlaceBuildingInWorldCommand : BaseCommand, Core.IEventHandler
    {
        /// <summary>
        /// Object id passed to the collider whitelist in Start, so that input is first narrowed to
        /// the world shop button.
        /// </summary>
        private const string SHOP_BUTTON_OBJECT_ID = "worlduishopbutton";

        /// <summary>
        /// Key in the command data that holds the shop item id for this step.
        /// </summary>
        private const string SHOP_ITEM_ID = "shop-item-id";

        /// <summary>
        /// Shop item to highlight once the shop opens; HandleEvent uses it to find the shop entry
        /// and to narrow the whitelist.
        /// </summary>
        private string shopItemId;

        /// <summary>
        /// Building this step waits for; compared with the string payload of the placement and
        /// construction events.
        /// </summary>
        private string buildingId;

        /// <summary>
        /// Set when the shop opens; ShowBouncingArrowOverShopItem needs it to be set first.
        /// </summary>
        private Transform shopItemTransform;

        public PlaceBuildingInWorldCommand() { }

        /// <summary>
        /// Subscribes before validating, so each early exit must go through Complete, which removes
        /// all five subscriptions again.
        /// </summary>
        public override void Start()
        {
            Core.GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);
            Core.GlobalEventDispatcher.Subscribe("PLACEABLE_SHOP_OPENED", this, true);
            Core.GlobalEventDispatcher.Subscribe("EDIT_PLACEABLE_MENU_OPENED", this, true);
            Core.GlobalEventDispatcher.Subscribe("BUILDING_PLACED_IN_WORLD", this, true);
            Core.GlobalEventDispatcher.Subscribe("BUILDING_CONSTRUCTED", this, true);

            shopItemId = data.Opt<string>(SHOP_ITEM_ID);
            if (string.IsNullOrEmpty(shopItemId))
            {
                logger.Error("Missing shop item id");
                Complete();
                return;
            }

            buildingId = data.Opt<string>(BUILDING_ID_KEY);
            if (string.IsNullOrEmpty(buildingId))
            {
                logger.Error("Missing building id");
                Complete();
                return;
            }

            // Until the shop opens, only the shop button's object id is on the whitelist; the shop
            // item replaces it in the PLACEABLE_SHOP_OPENED handler.
            action.WhitelistCollidersByObjectId(new List<string> { SHOP_BUTTON_OBJECT_ID });
        }

        /// <summary>
        /// Places the building with no player input: it resolves shop item → placeable def → new
        /// placeable, finds a free cell, confirms the edit, marks the building idle and grants XP.
        /// Every failure logs and completes, so the step never blocks.
        /// </summary>
        public override void AutoRun()
        {
            buildingId = data.Opt<string>(BUILDING_ID_KEY);
            if (string.IsNullOrEmpty(buildingId))
            {
                logger.Error("Missing building id");
                Complete();
                return;
            }

            // The building already exists, so there is nothing to place and the step finishes
            // quietly.
            if (BuildingManager.GetBuilding(buildingId) != null)
            {
                Complete();
                return;
            }

            shopItemId = data.Opt<string>(SHOP_ITEM_ID);
            if (string.IsNullOrEmpty(shopItemId))
            {
                logger.Error("Missing shop item id");
                Complete();
                return;
            }

            ShopItemDef shopItemDef = ShopManager.GetShopItemDef(shopItemId);
            if (shopItemDef == null)
            {
                logger.Error("Missing shop item for item id {0}", shopItemId);
                Complete();
                return;
            }

            // The placeable is created from the shop item's building id. The id under
            // BUILDING_ID_KEY is used only for the existence check above.
            PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);
            if (placeableDef == null)
            {
                logger.Error("Missing placeable def {0}", shopItemDef.BuildingId);
                Complete();
                return;
            }

            Placeable placeable;
            PlaceableModel placeableModel;
            PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);
            if (placeable == null)
            {
                logger.Error("Placeable could not be created {0}.", placeableDef.Id);
                Complete();
                return;
            }

            // Find an available grid position
            GameStates.World.Grid parentGrid = null;
            int index = -1;

            // Init
            placeable.Init(placeableModel, parentGrid);

            // Try auto-placing the building
            if (!WorldManager.CurrentWorld.GetFirstAvailableGridPosition(placeable, out parentGrid, out index))
            {
                logger.Error("There is nowwhere to place this placeable {0}.", placeableDef.Id);
                Complete();
                return;
            }

            // Edit
            placeable.Editing = true;

            placeable.ParentGrid = parentGrid;
            placeable.AnchorCellIndex = index;
            // Position is taken from the parent grid's snapping after the grid and anchor index
            // are set, because both feed into the snapped position.
            placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);

            // Finish editing
            // Confirm... we have a parent grid
            if (!placeable.ConfirmEdit())
            {
                logger.Error("Cannot confirm editing for placeable {0}.", placeableDef.Id);
                Complete();
                return;
            }

            // Just work in idle
            placeable.Building.Model.BuildingState = Kitty.DataModel.Buildings.BaseBuildingModel.BuildingStates.Idling;

            // Give it xp
            Kitty.DataModel.Buildings.BuildingDef buildingDef = BuildingManager.GetBuildingDef(placeable.Building.Id);
            if (buildingDef != null)
            {
                // XP and the three tracking counters (all buildings, the building's group, this
                // building id) are applied only when a building def is found. If it is missing,
                // the placement still stands.
                PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted).Apply();

                Kitty.Tracking.ActionTracker.Track(Kitty.Tracking.ActionTracker.ConstructPath("buildings", "constructed"), 1, true);
                Kitty.Tracking.ActionTracker.Track(Kitty.Tracking.ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1, true);
                Kitty.Tracking.ActionTracker.Track(Kitty.Tracking.ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1, true);
            }

            Complete();
            return;
        }

        /// <summary>
        /// Mirrors ShouldExecute: earlier commands run only while this step still has work to do.
        /// </summary>
        public override bool ShouldExecutePreviousCommands()
        {
            if (ShouldExecute() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Returns false once a building with the data's building id exists, so a finished step is
        /// skipped. Also refreshes the buildingId field as a side effect.
        /// </summary>
        public override bool ShouldExecute()
        {
            buildingId = data.Opt<string>(BUILDING_ID_KEY);

            if (BuildingManager.GetBuilding(buildingId) != null)
                return false;

            return true;
        }

        /// <summary>
        /// Unsubscribes before base.Complete so that no world event reaches this command after it
        /// has finished.
        /// </summary>
        public override void Complete()
        {
            Core.GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
            Core.GlobalEventDispatcher.Unsubscribe("PLACEABLE_SHOP_OPENED", this);
            Core.GlobalEventDispatcher.Unsubscribe("EDIT_PLACEABLE_MENU_OPENED", this);
            Core.GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);
            Core.GlobalEventDispatcher.Unsubscribe("BUILDING_CONSTRUCTED", this);
            base.Complete();
        }

        /// <summary>
        /// Each case narrows what the player can do, following the steps shop opened → item picked
        /// → building placed → building constructed.
        /// </summary>
        public void HandleEvent(string eventId, object eventData)
        {
            switch (eventId)
            {
                case "ACTION_CHANGED_EVENT":
                    // Add actions lose input handling and edit actions lose click handling. The
                    // checks run in order, so an object that matches both types gets only the
                    // first change.
                    if (eventData is AddPlaceableAction)
                    {
                        BaseAction actionChangedEventData = eventData as BaseAction;
                        actionChangedEventData.HandlesInput = false;
                    }
                    else if (eventData is EditPlaceableAction)
                    {
                        EditPlaceableAction editPlaceableAction = eventData as EditPlaceableAction;
                        editPlaceableAction.HandleClick = false;
                    }
                    break;

                case "PLACEABLE_SHOP_OPENED":
                    // The shop is read from WorldUI rather than from eventData. If it is missing,
                    // the whole step is abandoned.
                    PlaceableShop placeableShop = WorldUI.Instance.PlaceableShop;
                    if (placeableShop == null)
                    {
                        logger.Error("Placeable shop is not open");
                        Complete();
                        return;
                    }

                    // Highlight the desired shop item
                    PlaceableShopItem placeableShopItem = placeableShop.GetShopItemById(shopItemId);
                    if (placeableShopItem == null)
                    {
                        logger.Error(string.Format("Shop item {0} is not valid", shopItemId));
                        Complete();
                        return;
                    }
                    shopItemTransform = placeableShopItem.transform;

                    // Replaces the shop-button whitelist with just this shop item, so no other
                    // item can be picked.
                    action.WhitelistCollidersByShopItemId(new string[] { shopItemId });
                    break;

                case "EDIT_PLACEABLE_MENU_OPENED":
                    // The cancel button is disabled so the player cannot back out of placing
                    // during this step.
                    WorldUI.Instance.EditPlaceableMenu.DisableCancelButton();
                    break;

                case "BUILDING_PLACED_IN_WORLD":
                    WorldUI.Instance.ClosePlaceableShop(false);
                    // Passing null clears the object-id whitelist that Start set up for the shop
                    // button.
                    action.WhitelistCollidersByObjectId(null);

                    // This local shadows the field, so the comparison uses this.buildingId.
                    // Placement of any other building closes the shop but adds nothing to the
                    // whitelist.
                    string buildingId = eventData as string;
                    if (buildingId == this.buildingId)
                    {
                        action.WhitelistCollidersByBuildingId(new string[] { buildingId });
                    }
                    break;

                case "BUILDING_CONSTRUCTED":
                    string constructedBuildingId = eventData as string;
                    // Only the construction of this step's own building ends the command; events
                    // for other buildings are ignored.
                    if (constructedBuildingId == this.buildingId)
                    {
                        Complete();
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the arrow settings and hands them to UIBouncingArrowManager. The arrow points
        /// down (facing S) at the shop item. The x offset is half the widget width, so width 200
        /// gives offset (100, 100, 0). It moves 10 along y with a period of 1.
        /// </summary>
        private void ShowBouncingArrowOverShopItem()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            UIWidget shopItemWidget = shopItemTransform.GetComponent<UIWidget>();
            data.Set("targetTransform", shopItemTransform);
            data.Set("isTargetUIObject", true);
            data.Set("offset", new Vector3(shopItemWidget.width / 2f, 100, 0));
            data.Set("facingDirection", UIBouncingArrow.FacingDirections.S);
            data.Set("bounceDistance", new Vector2(0, 10));
            data.Set("bouncePeriod", 1f);

            UIBouncingArrowManager.Create(data);
        }
    }
}
