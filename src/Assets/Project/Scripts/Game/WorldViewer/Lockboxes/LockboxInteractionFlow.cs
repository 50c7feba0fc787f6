/*
 * Runs one player interaction with a lockbox building: it completes at once if already collected,
 * claims directly when the chest is free, or asks for payment through a popup. Begin chooses the
 * friend or local path from building.IsFriend, and the cost, timer pause, accept and reject calls
 * all follow that same choice on the shared model. Each path that finishes raises Completed.
 */
using System;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.WorldViewer.UI.Lockboxes;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.WorldViewer.Lockboxes {
    public class LockboxInteractionFlow {
        private readonly LockboxBuilding building;
        private readonly WorldLockboxModel lockboxModel;
        private readonly System.Random rng;
        private const string ITEM_BUY_ITEM_ID = "Lockbox";

        public LockboxInteractionFlow(LockboxBuilding building, WorldLockboxModel lockboxModel, System.Random rng = null) {
            if (building == null) throw new ArgumentNullException("building");
            if (lockboxModel == null) throw new ArgumentNullException("lockboxModel");

            this.building = building;
            this.lockboxModel = lockboxModel;
            // When no generator is passed, a new unseeded System.Random is used, so chest costs
            // differ from run to run.
            this.rng = rng ?? new System.Random();
        }

        public void Begin() {
            if (building.Collected) {
                Complete();
                return;
            }

            int cost = building.IsFriend
                ? lockboxModel.GetFriendChestCost(rng)
                : lockboxModel.GetLocalChestCost(rng);

            // A zero or negative cost skips the timer pause and the popup entirely.
            if (cost <= 0) {
                Claim();
                return;
            }

            // The chest timer is paused only on the paid path, just before the popup is shown.
            if (building.IsFriend) {
                lockboxModel.PauseFriendChestTimer();
            } else {
                lockboxModel.PauseLocalChestTimer();
            }

            LockboxConfirmationPopup.Display(cost, ITEM_BUY_ITEM_ID, delegate(bool accepted) {
                if (accepted) {
                    Claim();
                    return;
                }

                Reject();
            });
        }

        private void Claim() {
            LootContainerModel container = building.IsFriend
                ? lockboxModel.AcceptFriendChest()
                : lockboxModel.AcceptLocalChest();

            // The spawner is captured by the Open callback, so loot appears at the building's
            // position only after opening finishes.
            var DobrisLootSpawner = new Kitty.GameStates.WorldViewer.LootSpawners.DoobrisLootSpawner();
            DobrisLootSpawner.StorePendingLoot(container, ITEM_BUY_ITEM_ID, null);
            building.Open(delegate {
                DobrisLootSpawner.Spawn(building.transform.position);
            });

            // The sound and Complete run right away and do not wait for the open callback.
            AudioManager.PlayAudio("sfx_receive_xp", 0f, false, false);
            Complete();
        }

        private void Reject() {
            if (building.IsFriend) {
                lockboxModel.RejectFriendChest();
            } else {
                lockboxModel.RejectLocalChest();
            }

            // A rejected chest is removed from the world before Completed is raised.
            building.Despawn();
            Complete();
        }

        /// <summary>
        /// Starting with an empty delegate lets Complete raise the event even when nothing is
        /// subscribed.
        /// </summary>
        public event EventHandler Completed = delegate { };

        protected void Complete() {
            this.Completed(this, EventArgs.Empty);
        }
    }
}
