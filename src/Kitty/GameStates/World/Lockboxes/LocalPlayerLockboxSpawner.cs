/*
 * Spawns and despawns the local player's lockbox in response to the shared WorldLockboxModel. Init
 * runs the base setup, subscribes to the model's SpawnRequested and DespawnRequested events, and
 * spawns at once when ShouldSpawnLocalChest returns true. Dispose unsubscribes before running the
 * base cleanup. Requests are acted on only when this spawner's own GlobalModel is the sender.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer;

namespace Kitty.GameStates.World.Lockboxes
{
    public class LocalPlayerLockboxSpawner : LockboxSpawner
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<LocalPlayerLockboxSpawner>();


        #region Initialization

        public LocalPlayerLockboxSpawner(WorldLockboxModel globalModel, World world, ICollection<Grid> grids) : base(globalModel, world, grids)
        {
        }

        public override void Init()
        {
            base.Init();

            GlobalModel.SpawnRequested += OnSpawnRequested;
            GlobalModel.DespawnRequested += OnDespawnRequested;

            if (GlobalModel.ShouldSpawnLocalChest())
            {
                logger.Debug("Initialized & spawning chest");
                Spawn();
            }
            else
            {
                logger.Debug("Initialized & NOT spawning chest");
            }
        }

        public override void Dispose()
        {
            GlobalModel.SpawnRequested -= OnSpawnRequested;
            GlobalModel.DespawnRequested -= OnDespawnRequested;

            base.Dispose();
        }

        #endregion


        #region Event Callbacks

        /// <summary>
        /// Events that arrive with any other sender are ignored, even though the handler is
        /// registered on GlobalModel.
        /// </summary>
        private void OnSpawnRequested(object sender, EventArgs e)
        {
            if (sender != GlobalModel)
            {
                return;
            }

            logger.Debug("Spawn requested");
            Spawn();
        }

        private void OnDespawnRequested(object sender, EventArgs e)
        {
            if (sender != GlobalModel)
            {
                return;
            }

            logger.Debug("Despawn requested");
            DespawnAll();
        }

        #endregion


        #region Core


        /// <summary>
        /// Spawns a lockbox and, when Spawn returns a placeable, sets its "isfriend" instance data
        /// to false. A null result leaves nothing to tag.
        /// </summary>
        private void SpawnLocalLockbox()
        {
            Placeable placeable = Spawn();

            if (placeable == null)
            {
                return;
            }

            // Keep track of whether this is a friend or not.
            placeable.PlaceableModel.SetInstanceData("isfriend", false);
        }
        #endregion
    }
}
