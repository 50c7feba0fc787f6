/*
 * Handles the player selecting a debris building. OnEnter completes at once if the debris is
 * already destroyed or is not destroyable. If the building definition names a debris clearer, it
 * hides the HUD and shows the debris menu with OnDestroyDebris as its confirm callback; otherwise
 * it clears the debris right away. OnDestroyDebris grants the debris loot, either as doobers the
 * player taps or straight into the inventory, then changes the state machine to
 * DestroyDebrisAction. While the menu is open, a click elsewhere closes it, and a click on another
 * debris building tries to select that building directly.
 */
using System.Collections.Generic;

using Core;
using gs.data;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    public class ManageDebrisBuildingAction : ManageBuildingAction
    {
        /// <summary>
        /// Key in a doober's data that holds the pending inventory guid, applied when the doober
        /// reaches its receiver.
        /// </summary>
        private const string PENDING_ITEM_KEY = "pendingitemguid";
        /// <summary>
        /// Distance in world units from the building position to each doober's target point.
        /// </summary>
        private const float DEBRIS_DOOBER_DIST = 1.0f;
        /// <summary>
        /// Seconds before an untapped doober is clicked automatically through SetAutoClickTimer.
        /// </summary>
        private const float DEBRIS_DOOBER_AUTO_COLLECT_TIME = 5.0f;
        /// <summary>
        /// Passed to HideDebrisBuildingMenu in OnExit; it is true only while switching directly to
        /// another debris building.
        /// </summary>
        private bool closeMenuImmediately;

        public DebrisBuilding Building { get { return this.building as DebrisBuilding; } }
        /// <summary>
        /// True when the building definition has a non-empty DebrisClearerId. It decides whether
        /// the menu is shown, whether the camera focuses and whether the building jiggles.
        /// </summary>
        public bool HasDebrisClearer { get { return !string.IsNullOrEmpty(Building.Model.BuildingDef.DebrisClearerId); } }

        protected override bool ShouldJiggle { get { return HasDebrisClearer; } }

        public ManageDebrisBuildingAction()
        {

        }

        public override void OnEnter()
        {
            // The building is read before base.OnEnter because the IsDestroyed check has to come
            // first; an already destroyed debris completes without running the base setup.
            this.building = this.stateData.Get<BaseBuilding>("building");

            if (this.Building.IsDestroyed)
            {
                this.Complete();
            }
            else
            {
                base.OnEnter();

                if (!this.Building.Destroyable)
                {
                    // If this DebrisBuilding is NOT destroyable
                    // Then exit back to the world state
                    this.Complete();
                }
                else if (this.HasDebrisClearer)
                {
                    // Show that DebrisClearer controller menu
                    this.Owner.Container.HideHud();
                    this.Owner.Container.ShowDebrisBuildingMenu(this.Building, this.placeableTransform, this.OnDestroyDebris);
                }
                else
                {
                    // If this DebrisBuilding does NOT have a DebrisClearer
                    // Then just destroy the debris
                    this.OnDestroyDebris();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            // Mirrors OnEnter: the HUD and menu are only touched when the clearer menu was shown.
            if (this.HasDebrisClearer)
            {
                this.Owner.Container.ShowHud();
                this.Owner.Container.HideDebrisBuildingMenu(this.closeMenuImmediately);
            }
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            if (!this.handlesInput)
            {
                return;
            }

            switch (inputEventInfo.EventType)
            {
                case InputEvents.Clicked:
                {
                    // Make sure the clicked item is either NOT a building or is another DebrisBuilding
                    Placeable clickedPlaceable = RaycastUtils.RaycastPlaceable(inputEventInfo.Position);
                    // A click on empty space, on a placeable without a building, or on this same
                    // debris closes the menu, and so does a click on any non-debris building.
                    // Another debris building is passed to TryHandleBuildingSelection with the
                    // menu set to close immediately, and both flags are reset if the selection
                    // fails. Only this debris case falls through to base.OnInputEvent.
                    if (clickedPlaceable == null || clickedPlaceable.Building == null || clickedPlaceable.Building == this.building)
                    {
                        this.Complete();
                        return;
                    }
                    else if (clickedPlaceable.Building is DebrisBuilding)
                    {
                        this.closeMenuImmediately = true;
                        this.handlesBuildingSelection = true;

                        Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);
                        bool result = this.TryHandleBuildingSelection(inputEventInfo, ray);

                        if (!result)
                        {
                            this.closeMenuImmediately = false;
                            this.handlesBuildingSelection = false;
                        }
                    }
                    else
                    {
                        this.Complete();
                        return;
                    }

                    break;
                }
            }

            base.OnInputEvent(inputEvent, inputEventInfo);
        }

        protected override void TryFocusOnBuilding()
        {
            // The camera moves only when the clearer menu is shown; debris cleared on the spot
            // does not pull focus.
            if (this.focusCameraOnBuilding && this.HasDebrisClearer)
            {
                WorldCamera.ActiveInstance.FocusOnTarget(this.building.GetBounds(false).center);
            }
        }

        protected void OnDestroyDebris()
        {
            // Without a doobrisController (the animator removal path), loot comes out as tappable
            // doobers. With a controller, each loot entry goes straight into the inventory.
            bool hardcore = Building.doobrisController == null;

            string lootId = Building.DebrisClearLootId;
            if (!string.IsNullOrEmpty(lootId))
            {
                Kitty.DataModel.LootContainerModel loot = LootManager.GetLoot(lootId);
                Vector3 headPosition = building.transform.position;

                foreach (Kitty.DataModel.LootModel l in loot)
                {
                    // Each doober targets a random point on a sphere of radius DEBRIS_DOOBER_DIST
                    // around the building. For example, a building at (10, 0, 5) could send a
                    // doober to (10.6, 0.8, 5).
                    Vector3 doobPosition = headPosition + Random.onUnitSphere * DEBRIS_DOOBER_DIST;
                    if (hardcore)
                    {
                        CreateDebrisRewardDoober(l, doobPosition);
                    }
                    else
                    {
                        InventoryManager.AddLootInventoryItem(l.ItemId, l.Count, Building.Model.BuildingDef.GroupId, "Collect", Building.Model.Id).Apply();
                    }
                }
            }

            ActionTracker.Track(ActionTracker.ConstructPath("debrislootcollected", Building.Placeable.Id), 1, true);

            // Change to the DestroyDebris state
            this.stateMachine.ChangeState(new DestroyDebrisAction(), new PropertyContainer("building", this.building), false);
        }

        private void CreateDebrisRewardDoober(Kitty.DataModel.LootModel loot, Vector3 debrisWorldPos)
        {
            // The loot is first held as pending inventory under a guid. It is applied only when
            // the doober finishes its flight to the receiver.
            string lootGuid = InventoryManager.AddToPending(loot.ItemId, loot.Count, Building.Model.BuildingDef.GroupId, "Collect", Building.Model.Id);
            var data = (Dictionary<string, object>)Data.Obj(
                PENDING_ITEM_KEY, lootGuid,
                "itemquantity", loot.Count
                );
            Doober doober = DooberManager.Instance.CreateDoober(data, null);

            // The doober starts at the building and is shot out to debrisWorldPos. If the player
            // does not tap it, it clicks itself after DEBRIS_DOOBER_AUTO_COLLECT_TIME seconds.
            doober.SetWorldPosition(building.transform.position);
            doober.SetIcon(ItemManager.GetIconAssetKey(loot.ItemId));
            doober.SetBackgroundActive(true);
            doober.SetColliderEnabled(true);

            doober.ScaleUp();

            doober.TweenWorldPosition(debrisWorldPos, Doober.WorldTweenType.Shoot, false);
            doober.SetAutoClickTimer(DEBRIS_DOOBER_AUTO_COLLECT_TIME);

            GlobalEventDispatcher.DispatchEvent("DEBRIS_LOOT_CREATED_EVENT", lootGuid);

            // On a tap or auto click, the doober flies to the receiver for its item. The
            // receiver's position is first converted into the local space of DooberParent.
            doober.ClickCallback += delegate (Doober d)
            {
                doober.SetBackgroundActive(false);
                Kitty.GameStates.WorldViewer.UI.IDooberReceiver receiver = LootManager.GetLootDooberReceiver(loot.ItemId);
                receiver.PrepareToReceiveDoober();

                Vector3 tweenPosition = DooberManager.Instance.DooberParent.InverseTransformPoint(receiver.DooberDestination.position);
                doober.TweenCompleteCallback += delegate (Doober __)
                {
                    receiver.PlayHitReact();

                    // The guid is looked up in the doober's own data before the pending item is
                    // removed and applied.
                    if (doober.Data.ContainsKey(PENDING_ITEM_KEY))
                    {
                        InventoryManager.RemoveAndApplyPending((string)doober.Data[PENDING_ITEM_KEY]);
                    }

                    GlobalEventDispatcher.DispatchEvent("DEBRIS_LOOT_COLLECTED_EVENT", lootGuid);
                };

                doober.SetTrailParticleActive(true);
                doober.TweenPosition(tweenPosition, true);
            };
        }
    }
}
