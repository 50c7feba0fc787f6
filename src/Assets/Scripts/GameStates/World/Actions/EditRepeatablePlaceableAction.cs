using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    /// <summary>
    /// Repeatable placeables may be moved by drag and drop, but only to a location of its sub-type. For example, a farm fence
    /// may be moved only to another place of a farm fence, but a fence may not be moved to a drink machine tile. If a player
    /// attempts that or moves an object outside of the map - it is destroyed. This state handles these rules.
    /// </summary>
    public class EditRepeatablePlaceableAction : BaseAction
    {
        private Placeable origPlaceable;
        private ShopItemDef shopItemDef = null;
        private bool movingPlaceable;
        /// <summary>
        /// True while origPlaceable holds an unconfirmed edit. Complete cancels that edit while
        /// this is set, so it must be cleared once the edit is confirmed or dropped.
        /// </summary>
        private bool editingPlaceable;
        private BuildingDef buildingDef;
        private PlaceableDef placeableDef;

        public override void OnEnter()
        {
            base.OnEnter();

            handlesWorldDrag = true;
            handlesWorldZoom = true;
            handlesBuildingSelection = false;
            handlesCellSelection = false;
            handlesPlaceableSelection = true;

            origPlaceable = stateData.Get<Placeable>("placeable");
            if (stateData.ContainsKey("placeableShopItemDefId")) {
                string shopItemDefId = stateData.Get<string>("placeableShopItemDefId");
                shopItemDef = Kitty.Managers.ShopManager.GetShopItemDef(shopItemDefId);
            }

            // Hide edit container buttons
            Owner.Container.EditPlaceableMenu.EnablePlaceableStorage(false);
            Owner.Container.EditPlaceableMenu.EnablePlaceableRotation(false);

            // A newly created placeable is picked up and moves with the pointer at once. An
            // existing one opens the repeatables bar instead and leaves editingPlaceable false.
            if (origPlaceable.IsNewlyCreated()) {
                origPlaceable.CreateBuilding(true);
                origPlaceable.BeginEditing();
                movingPlaceable = true;
                editingPlaceable = true;
                origPlaceable.SetAnimatorPlaceableAction("Up");
            }
            else {
                WorldUI.Instance.ShowEditRepeatableBuildingUI(Complete, origPlaceable.Building.Model.BuildingDef);
            }

            // These are read after the branch, which calls CreateBuilding for a newly created
            // placeable.
            this.buildingDef = origPlaceable.Building.Model.BuildingDef;
            this.placeableDef = PlaceableManager.GetPlaceableDef(origPlaceable.PlaceableModel.PlaceableId);

            // Hide idle UI
            Owner.Container.HideButtons();
            Owner.Container.HideQuestLog();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Complete()
        {
            base.Complete();

            // Hide edit panel
            Owner.Container.HideEditPlaceablePanel();

            WorldUI.Instance.HideEditRepeatableBuildingUI();

            // Leaving before confirming rolls back the pending edit.
            if (editingPlaceable) {
                origPlaceable.CancelEdit();
            }
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            switch (inputEvent)
            {
                case InputEvents.DragBegin:
                    if (editingPlaceable) {
                        // Hide edit panel when dragging
                        Owner.Container.HideEditPlaceablePanel();

                        // Check if we have selected a placeable
                        var placeable = RaycastUtils.RaycastPlaceable(inputEventInfo.Position);
                        // Moving starts only if the drag began on the placeable being edited.
                        // Otherwise movingPlaceable stays false and the base class pans the world.
                        if (placeable == origPlaceable) {
                            movingPlaceable = true;
                        }
                    }
                    break;

                case InputEvents.DragEnd:
                    if (editingPlaceable) {
                        movingPlaceable = false;

                        // Show placeable edit panel if we have placed it on a valid location
                        if (origPlaceable.IsValid) {
                            // Snaps to the final position with dragEnd true before confirming.
                            DragPlacable(inputEventInfo.Position, true);
                            ConfirmPlaceableEdit();
                        }
                        else {
                            /*
                             * Check that the repeatable at the new location is of the same region as the original one and behaves as follows:
                             * 1. a new repeatable was placed over old repeatable -> remove the old repeatable
                             */
                            Cell c = RaycastUtils.RaycastCell(inputEventInfo.Position);
                            if (c != null) {
                                Placeable placeable = PlaceableManager.GetPlaceable(c.PlaceableId);
                                // Replacement needs the same BuildingType. A different def Id
                                // means a different sub-type of the same repeatable.
                                if (placeable != null && placeable.Building.Model.BuildingDef.BuildingType == buildingDef.BuildingType) {
                                    if (placeable.Building.Model.BuildingDef.Id != buildingDef.Id) {
                                        // got a repeatable of the same type, destroy previous one and place the new one (same type of repeatable, but maybe different sub-type, based on def id)
                                        DestroyExistingPlaceable(placeable);
                                        DragPlacable(inputEventInfo.Position, true);
                                        ConfirmPlaceableEdit();
                                    }
                                    else {
                                        /* got the same thing under the cursor - cancel the new placement and return to the repeatables bar in case the player wants to select something new */
                                        if (editingPlaceable) {
                                            origPlaceable.CancelEdit();
                                        }
                                        // With this cleared, a later Complete no longer cancels
                                        // anything.
                                        editingPlaceable = false;
                                        WorldUI.Instance.ShowEditRepeatableBuildingUI(Complete, buildingDef);
                                    }
                                }
                                else
                                {
                                    // got a non-repeatable building/other stuff in this cell
                                    InvalidatePlaceableEdit(inputEventInfo.Position);
                                }
                            }
                            else
                            {
                                // no cell found, something below the camera
                                InvalidatePlaceableEdit(inputEventInfo.Position);
                            }
                        }
                    }
                    break;

                case InputEvents.DragUpdate:
                    // While Bump reports the camera is scrolling, the placeable is moved from
                    // Update instead.
                    if (editingPlaceable && movingPlaceable && !WorldCamera.ActiveInstance.Bump(inputEventInfo.Position))
                    {
                        DragPlacable(inputEventInfo.Position, false);
                    }
                    break;

                case InputEvents.TouchBegin:
                    if (editingPlaceable) {
                        // Hide edit panel when dragging
                        Owner.Container.HideEditPlaceablePanel();
                    }
                    break;

                case InputEvents.TouchEnd:
                    if (editingPlaceable)
                    {
                        movingPlaceable = false;

                        // Check if we should show edit panel
                        if (origPlaceable.IsValid) {
                            DragPlacable(inputEventInfo.Position, true);
                            ConfirmPlaceableEdit();
                        }
                        else {
                            // Show edit panel
                            Owner.Container.ShowEditPlaceablePanel(origPlaceable.transform, origPlaceable.IsValid);
                        }
                    }
                    break;

                case InputEvents.Clicked:
                    if (editingPlaceable) {
                        // A click while editing drops the placement only when the current spot is
                        // invalid.
                        if (!origPlaceable.IsValid) {
                            CancelPlaceableEdit();
                        }
                    }
                    else {
                        /*
                         * Handle click events in order to replace repeatables:
                         * 1. if we get a repeatable of the same type, but different subtype -> destroy that, place a new one on its location
                         * 2. if we get a repeatable of the same type and subtype -> destroy that
                         * */
                        RaycastHit hitInfo;
                        Placeable placeable = RaycastUtils.RaycastPlaceable(WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position), out hitInfo);
                        if (placeable != null) {
                            if (placeable.Building.Model.BuildingDef.BuildingType == buildingDef.BuildingType) {
                                // This must be read before the clicked placeable is destroyed.
                                bool created = placeable.Building.Model.BuildingDef.Id != buildingDef.Id;
                                DestroyExistingPlaceable(placeable);
                                if (created) {
                                    // TryCreatePlaceableAtPos refuses cells that still report a
                                    // placeable, so the old one is destroyed first.
                                    TryCreatePlaceableAtPos(hitInfo.point);
                                }
                                else {
                                    // deselect the previous thumb when delete placeable
                                    GlobalEventDispatcher.DispatchEvent("UPDATE_REPEATABLE_PLACEABLES", buildingDef.BuildingType);
                                }
                            }
                        }
                        else {
                            Cell c = RaycastUtils.RaycastCell(inputEventInfo.Position);
                            if (c != null) {
                                TryCreatePlaceableAtPos(c.Position);
                            }
                        }
                    }
                    break;
            }

            // While a placeable is being moved, input is kept from the base class so the same drag
            // does not also pan the camera.
            if (!movingPlaceable) {
                base.OnInputEvent(inputEvent, inputEventInfo);
            }
        }

        public override bool HandleBackButton()
        {
            // Ignore if we are not handling input
            if (!handlesInput)
                return false;

            Complete();
            return true;
        }

        public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer)
        {
            base.OnStateMachineEvent(e, propertyContainer);

            switch (e) {
                case "cancel_placeable_edit_event":
                    CancelPlaceableEdit();
                    break;

                case "confirm_placeable_edit_event":
                    ConfirmPlaceableEdit();
                    break;
            }
        }

        #region Helpers

        private void ConfirmPlaceableEdit() {
            // If confirming fails, editingPlaceable stays true, so a later Complete still cancels
            // the edit.
            if (!origPlaceable.ConfirmEdit(stateData)) {
                return;
            }

            if (editingPlaceable)
            {
                ((origPlaceable.Building as BaseRepeatableBuilding)).UpdateView(true);
                origPlaceable.Building.Placed();
                GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_WORLD", origPlaceable.Building.Model.Id);
            }

            // Make sure we dont destroy the placeable again at the end of the placeable edit action
            editingPlaceable = false;

            WorldUI.Instance.ShowEditRepeatableBuildingUI(Complete, origPlaceable.Building.Model.BuildingDef);
        }

        private void CancelPlaceableEdit() {
            // Cancel edit
            if (editingPlaceable) {
                origPlaceable.CancelEdit();

                // Show shop panel again when exiting this panel
                Owner.QueueAction(new AddPlaceableAction(), new PropertyContainer(new object[] { "centerOnShopItemDefId", shopItemDef.Id }));
                Complete();
            }
        }

        /// <summary>
        /// Try placing a new repeatable (if of the same type) at a specified position. If placement is possible, make it look &amp; feel like a regular placement process.
        /// </summary>
        private bool TryCreatePlaceableAtPos(Vector3 position)
        {
            // A new repeatable is placed only on a grid cell that is empty and lies in an unlocked
            // region. In every other case this returns false.
            Grid grid = WorldManager.CurrentWorld.GetGridContainingPosition(position);
            if (grid != null) {
                Cell cell = (Cell)grid.GetCellAtWorldPosition(position);
                if (cell != null && !cell.HasPlaceable()) {
                    string regionId = RegionManager.GetRegionFromCell(cell);
                    if (RegionManager.IsRegionUnlocked(regionId)) {
                        return CreateDuplicatePlaceable(grid, cell) != null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create a new placeable at a specified position. Will look exactly like the previously selected repeatable.
        /// </summary>
        private Placeable CreateDuplicatePlaceable(Grid grid, Cell cell)
        {
            Placeable placeable;
            PlaceableModel model;
            PlaceableManager.CreatePlaceable(placeableDef, out placeable, out model);

            if (placeable == null)
            {
                return null;
            }

            placeable.Init(model);
            placeable.CreateBuilding(true);
            // Grid, position and anchor cell must be set before ConfirmEdit, which receives the
            // placement in this state.
            placeable.Editing = true;
            placeable.ParentGrid = grid;
            placeable.transform.position = cell.Position;
            placeable.AnchorCellIndex = cell.Index;
            placeable.ConfirmEdit(stateData);
            (placeable.Building as BaseRepeatableBuilding).UpdateView(true);
            placeable.Building.Placed();

            return placeable;
        }

        private void DestroyExistingPlaceable(Placeable placeable) {
            placeable.ResetEditState();
            PlaceableManager.DestroyPlaceable(placeable.Id);
        }

        private void InvalidatePlaceableEdit(Vector2 position) {
            // Snaps the placeable to the release point before checking validity. If the snapped
            // spot turns out valid, it is confirmed; otherwise the edit panel is shown.
            DragPlacable(position, true);
            GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_INVALID_LOCATION", origPlaceable.Id);

            // Check if we should show edit panel
            if (origPlaceable.IsValid) {
                DragPlacable(position, true);
                ConfirmPlaceableEdit();
            }
            else {
                // Show edit panel
                Owner.Container.ShowEditPlaceablePanel(origPlaceable.transform, origPlaceable.IsValid);
            }
        }
        #endregion

        public override void Update(float elapsed)

        {
            base.Update(elapsed);

            // Check for bump behaviour
            if (editingPlaceable && movingPlaceable) {
                // Uses the last known pointer position, so the placeable keeps following while the
                // camera scrolls under a finger that is not moving.
                if (WorldCamera.ActiveInstance.Bump(InputManager.Instance.LastPosition))
                {
                    DragPlacable(InputManager.Instance.LastPosition, false);
                }
            }
        }

        private void DragPlacable(Vector3 screenPosition, bool dragEnd)
        {
            if (editingPlaceable)
            {
                // Project screen position onto the ground plane
                Vector3 worldPos = CameraManager.ActiveCamera.Raycast(screenPosition, Vector3.zero, -1f);
                // Only x and z follow the pointer, so the object keeps its raised height above the
                // ground plane.
                worldPos.y = origPlaceable.transform.position.y;                // also, keep the editable object above plane

                // Move placeable to position
                origPlaceable.MoveTo(worldPos, dragEnd);
            }
        }

        protected override bool TryHandlePlaceableSelection(InputManager.InputEventInfo inputEventInfo)
        {
            if (!handlesPlaceableSelection) {
                return false;
            }

            Placeable placeable = RaycastUtils.RaycastPlaceable(inputEventInfo.Position);
            if (placeable != null && placeable.Building != null) {
                // don't react to ourselves while we are moving and don't react to other repeatable types
                if (placeable.Building.Model.BuildingDef.BuildingType != buildingDef.BuildingType || placeable.Building.Model.BuildingDef.Id == buildingDef.Id) {
                    return false;
                }
            }

            return base.TryHandlePlaceableSelection(inputEventInfo);
        }
    }
}
