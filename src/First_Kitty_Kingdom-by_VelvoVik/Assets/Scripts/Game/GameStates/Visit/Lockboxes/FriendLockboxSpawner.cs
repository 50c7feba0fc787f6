/*
 * Specialises the lockbox spawner for friend visits. After the base Init clears existing
 * lockboxes, it may spawn one chest and mark it with the "isfriend" instance flag. Ignore reports
 * an ignored friend chest only when a spawn was attempted and some lockbox still exists.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.WorldViewer;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.GameStates.WorldViewer.UI.Lockboxes;
using Kitty.Managers;

namespace Kitty.GameStates.Visit.Lockboxes {
    public class FriendLockboxSpawner : LockboxSpawner {
        /// <summary>
        /// Set as soon as a spawn is attempted, even if Spawn then returns null; Ignore also checks
        /// that a lockbox exists.
        /// </summary>
        private bool didSpawn;

        public FriendLockboxSpawner(WorldLockboxModel globalModel, Kitty.GameStates.World.World world, ICollection<Grid> grids)
        : base(globalModel, world, grids) { }

        public override void Init() {
            base.Init();
            // base.Init runs first, so old lockboxes are gone before the roll; the roll uses the
            // shared Rng.
            if (GlobalModel.Enabled && GlobalModel.ShouldSpawnFriendChest(Rng)) {
                didSpawn = true;
                SpawnFriendLockbox();
            }
        }

        public void Ignore() {
            if (didSpawn && AllLockboxes.Any()) {
                LockboxManager.WorldLockboxModel.IgnoreFriendChest();
            }
        }

        private void SpawnFriendLockbox() {
            var placeable = Spawn();
            if (placeable != null) {
                // Spawn returns null when creation or placement failed, so only a placed chest
                // gets the flag.
                placeable.PlaceableModel.SetInstanceData<bool>("isfriend", true);
            }
        }
    }
}
