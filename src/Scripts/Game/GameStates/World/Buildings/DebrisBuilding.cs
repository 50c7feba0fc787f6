/*
 * A world building for debris that can be cleared, possibly by using a required clearer item, and
 * that may drop loot named in its placeable instance data. The loot id is looked up on demand, and
 * the icon of its first loot item is passed to the doobris controller. The "ViewState_Clearable"
 * animator state is on from Init when no clearer is needed; otherwise it is on only while the
 * building is selected. Destroyable and CanClear combine ForcedDestroyable, any Character child,
 * and the player's stock of clearer items.
 */
using System.Linq;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class DebrisBuilding : BaseBuilding
    {
        public const string DEBRIS_CLEAR_LOOT_KEY = "debrisclearloot";

        [SerializeField]
        public DoobrisController doobrisController;

        private bool isDestroyed;

        public override void Init(DataModel.Buildings.BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);

            // Debris that needs no clearer shows the clearable state from the start; debris that
            // needs one shows it only while selected.
            if (!HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", true);
            }

            UpdateDoobrisIcon();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (doobrisController != null)
            {
                doobrisController.Dispose();
            }
        }

        public override void Selected()
        {
            base.Selected();

            ShowBuildingSelectedRing(BuildingSelectedRing.States.Active);

            if (HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", true);
            }
        }

        public override void Deselected()
        {
            base.Deselected();

            HideBuildingSelectedRing();

            if (HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", false);
            }
        }

        public void UpdateDoobrisIcon()
        {
            if (doobrisController != null)
            {
                // The key stays null when the debris has no loot or no loot item, and Init
                // receives null in that case.
                string iconKey = null;

                // Get the icon
                string rewardIconId = DebrisRewardItemId;
                if (!string.IsNullOrEmpty(rewardIconId))
                {
                    iconKey = Managers.ItemManager.GetIconAssetKey(rewardIconId);
                }

                doobrisController.Init(iconKey);
            }
        }

        // Retrieves the data and returns it, hasn't been set up at blueprint time so we need to get it dynamically
        public string DebrisClearLootId
        {
            get
            {
                // The value is read from the placeable's instance data on each access, so a change
                // there is seen right away.
                string debrisClearLootId = string.Empty;
                placeable.PlaceableModel.TryGetInstanceData(DEBRIS_CLEAR_LOOT_KEY, out debrisClearLootId);
                return debrisClearLootId;
            }
        }

        // Gets the ID of the first available loot option that this debris will produce.
        // This is used to pull the right display icon.
        public string DebrisRewardItemId
        {
            get
            {
                if (!string.IsNullOrEmpty(DebrisClearLootId))
                {
                    // Only the first loot entry is used. Each access of DebrisClearLootId reads
                    // the instance data again.
                    var loot = Managers.LootManager.GetLoot(DebrisClearLootId, 1).FirstOrDefault();
                    if (loot != null)
                    {
                        return loot.ItemId;
                    }
                }

                return null;
            }
        }

        // Can never be moved
        public override bool Movable
        {
            get { return false; }
        }

        // Can be removed if there is no character hiding on it.
        public bool Destroyable
        {
            // ForcedDestroyable overrides the check for a Character among the children.
            // ForceClearDebrisCommand sets it for its target buildings.
            get { return ForcedDestroyable || GetComponentInChildren<Character>() == null; }
        }

        public bool ForcedDestroyable { get; set; }

        public bool HasDebrisClearer
        {
            get { return !string.IsNullOrEmpty(Model.BuildingDef.DebrisClearerId); }
        }

        public bool CanClear
        {
            get
            {
                // Clearing needs Destroyable, and also, when a clearer is required, at least one
                // of that clearer's item in the inventory. The item is resolved through
                // GetDebrisClearerDef.
                return Destroyable && (!HasDebrisClearer ||
                                       Managers.InventoryManager.InventoryItemCount(DataModel.ItemDef.ItemType.DebrisClearer, Managers.BuildingManager.GetDebrisClearerDef(this.Model.BuildingDef.DebrisClearerId).Id) > 0);
            }
        }

        public bool IsDestroyed
        {
            get { return isDestroyed; }
            set { isDestroyed = value; }
        }
    }
}
