/*
 * Command that makes the player clear a given set of debris buildings and waits until both the
 * buildings and the loot they drop are gone. Start marks the target debris as force-destroyable,
 * whitelists their colliders, may turn on world drag and zoom, and subscribes to debris and action
 * events. HandleEvent counts loot drops up and loot pickups down, and on every clear or pickup it
 * either completes or refocuses the camera on the buildings that remain. AutoRun skips the
 * interaction: it consumes clearer items, grants the loot and destroys each building directly.
 * Complete restores the camera flags and the collider state, and unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;

namespace Kitty.Command
{
    public class ForceClearDebrisCommand : BaseManageBuildingCommand, IEventHandler
    {
        private const string ALLOW_CAMERA_CONTROLS_KEY = "allow-camera-controls";
        
        // Checksum used to determine when all debris is completley cleared.
        // if a debris loot drops, the checksum goes up, and when we receive an event
        // that the loot has been collected, the checksum goes down.
        private int debrisLootCheckSum = 0;
        
        /// <summary>
        /// When set, the two fields below hold the action's drag and zoom flags from before, and
        /// Complete writes them back.
        /// </summary>
        private bool allowCameraControl;
        private bool actionHandlesWorldDrag;
        private bool actionHandlesWorldZoom;

        public ForceClearDebrisCommand() : base()
        {
        }

        public override void Start()
        {
            // This subscription comes before base.Start, so any action change raised during the
            // base setup is already handled.
            GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);
            
            base.Start();

            // The counter is reset so a restarted command does not carry loot counts over from an
            // earlier run.
            debrisLootCheckSum = 0;

            if (buildingIds == null || buildingIds.Length == 0)
            {
                FailedComplete();
                return;
            }
            
            List<UnityEngine.GameObject> buildings = GetBuildingTargets(buildingIds);
            if (buildings == null || buildings.Count == 0)
            {
                Complete();
                return;
            }

            // Set desired buildings to forced destroyable
            foreach (DebrisBuilding building in buildingIds.Select(BuildingManager.GetBuilding).OfType<DebrisBuilding>())
            {
                // Forcing destroyable lets a target be cleared even if a Character is sitting on
                // it. Ids that are not debris buildings are skipped by OfType.
                building.ForcedDestroyable = true;
            }

            // Only the colliders of these buildings are turned back on, out of the ones the base
            // Start disabled.
            action.WhitelistCollidersByBuildingId(buildingIds);

            allowCameraControl = gs.data.Data.Opt<bool>(data, ALLOW_CAMERA_CONTROLS_KEY, false);
            if(allowCameraControl)
            {
                actionHandlesWorldDrag = action.HandlesWorldDrag;
                actionHandlesWorldZoom = action.HandlesWorldZoom;

                action.HandlesWorldDrag = true;
                action.HandlesWorldZoom = true;
            }
            
            // These events are subscribed only after setup succeeds. The early returns above never
            // reach this point.
            GlobalEventDispatcher.Subscribe("DEBRIS_CLEARED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("DEBRIS_LOOT_CREATED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("DEBRIS_LOOT_COLLECTED_EVENT", this, true);
        }

        public override void AutoRun()
        {
            base.AutoRun();
            
            if (buildingIds == null || buildingIds.Length == 0)
            {
                BaseCommand.logger.Error("Missing building ids");
                // Unlike the base AutoRun, this path completes the command even when there are no
                // ids.
                Complete();
                return;
            }

            // Check for all the building ids destroy them all, give out the resources, and any clear tools used.
            foreach (string buildingId in buildingIds)
            {
                DebrisBuilding building = BuildingManager.GetBuilding(buildingId) as DebrisBuilding;
                if (building == null)
                {
                    continue;
                }

                // First, remove the inventory item required to clear this debris building, if there is any.
                if (!string.IsNullOrEmpty(building.Model.BuildingDef.DebrisClearerId) &&
                    InventoryManager.InventoryItemCount(building.Model.BuildingDef.DebrisClearerId) > 0)
                {
                    InventoryManager.RemoveDebrisClearerItem(building.Model.BuildingDef.DebrisClearerId, 1, building.Model.BuildingDef);
                }

                // Now, give the player the loot for destroying this debris, if any.
                string debrisLootId = building.DebrisClearLootId;
                if (!string.IsNullOrEmpty(debrisLootId))
                {
                    LootContainerModel loot = LootManager.GetLoot(debrisLootId, 1);
                    foreach (LootModel lootModel in loot)
                    {
                        DataModel.IDeltaContext deltaContext = InventoryManager.AddCollectedInventoryItem(lootModel.ItemId, lootModel.Count, building.Model.BuildingDef);
                        if (deltaContext != null)
                        {
                            // A loot entry is granted only when the inventory returns a delta
                            // context to apply.
                            deltaContext.Apply();
                        }
                    }
                }
                
                // Finally, destroy the building instance.
                PlaceableManager.DestroyPlaceable(building.Placeable.Id);
            }
            
            Complete();
        }
        
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                // We need to disable "free look" mode when we're managing doobri buildings
                case "ACTION_CHANGED_EVENT":
                    // Only the debris manage and destroy actions have their input turned off here;
                    // other action changes go through unchanged.
                    if (eventData is ManageDebrisBuildingAction || eventData is DestroyDebrisAction)
                    {
                        BaseAction action = eventData as BaseAction;
                        action.HandlesInput = false;
                    }
                    break;
                
                case "DEBRIS_LOOT_CREATED_EVENT":
                    debrisLootCheckSum++;
                    break;

                case "DEBRIS_LOOT_COLLECTED_EVENT":
                    debrisLootCheckSum--;
                    // For example, clearing one building that drops 2 loot raises the count to 2.
                    // The clear event then does nothing, because the building is gone but loot
                    // remains. The first pickup brings the count to 1, and the second brings it to
                    // 0 and completes.
                    TryCompleteCommand();
                    break;

                case "DEBRIS_CLEARED_EVENT":
                    TryCompleteCommand();
                    break;
            }
        }

        private void TryCompleteCommand()
        {
            bool buildingsExist = BuildingsExist();

            // Complete only when all debris have been destroyed, and all resulting loot removed.
            if (!buildingsExist && debrisLootCheckSum == 0)
            {
                Complete();
            }
            else if (buildingsExist)
            {
                // While any target remains, the camera moves back to the buildings after each
                // clear or pickup.
                FocusOnBuildings();
            }
        }

        private void UnscribeFromAllEvents()
        {
            GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_CLEARED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_LOOT_CREATED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_LOOT_COLLECTED_EVENT", this);
        }
        
        public override void Complete()
        {
            UnscribeFromAllEvents();
            
            if(allowCameraControl)
            {
                // These are written back only when Start saved them, that is, when camera control
                // was allowed.
                action.HandlesWorldDrag = actionHandlesWorldDrag;
                action.HandlesWorldZoom = actionHandlesWorldZoom;
            }

            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }
            
            base.Complete();
        }

        protected override void FailedComplete()
        {
            UnscribeFromAllEvents();
            
            // The base FailedComplete calls the virtual Complete, so this class's Complete also
            // runs, unsubscribing again and restoring any saved camera flags.
            base.FailedComplete();
        }
    }
}
