/*
 * Ties a region's grid cells to a terrain lock state and rebuilds what is shown on those cells
 * when the state changes. The constructor resolves the grid and expands each anchor cell into a
 * 4x4 block of cell ids. SetTerrainState prepares the tile change at once, but all visible work
 * waits for the Applied event of the returned context. When fully locked, it applies the tiles,
 * creates a locked-state object once, instantiates non-debris placeables with markers off, and
 * hides the region's markers. Otherwise it removes the locked object and, after an optional delay,
 * applies the tiles, instantiates all placeables and re-enables markers. Teasers are shown only
 * while locked.
 */
using System.Collections.Generic;
using System.Linq;
using Kitty.DataModel;
using Kitty.DataModel.Terrain;
using UnityEngine;

namespace Kitty.GameStates.World.Regions {
    public class Region : System.IDisposable {
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<Region>();

        private World world;
        private Teaser[] teasers;
        private LockedStateObject lockedStateObject;
        /// <summary>
        /// Placeables whose markers were switched off during a locked apply; setting MarkersEnabled
        /// to true turns their markers back on and empties the list.
        /// </summary>
        private List<Placeable> disabledPlaceables = new List<Placeable>();

        public Region(RegionDef def, World world) {
            this.world = world;
            Def = def;
            Grid = world.GetGridById(def.GridGuid);
            // A grid lookup that returns null throws here, so a constructed Region always has a
            // Grid.
            if (Grid == null) {
                throw new System.ArgumentException(string.Format("Grid {0} for region {1} is invalid.  This region will be ignored.  Fix this in the WorldEditor.", def.GridGuid, def.Id));
            }
            // A null AnchorCellIds gives no cells. Otherwise each anchor adds 16 ids: with grid
            // width 10 and anchor 23 the block is 23-26, 33-36, 43-46 and 53-56. Overlapping
            // anchors add the same id more than once, because SelectMany does not remove
            // duplicates.
            Cells = def.AnchorCellIds == null
                ? new int[0]
                : def.AnchorCellIds.SelectMany(anchor => GetBlockFromAnchor(Grid.Width, anchor)).ToArray();
            // Looked up once here and reused by every teaser this region creates.
            TeaserParent = GetTeaserParent(Grid);
        }

        public RegionDef Def { get; private set; }

        public int[] Cells { get; private set; }

        public Grid Grid { get; private set; }

        public Transform TeaserParent { get; private set; }

        public LockedStateObject LockedStateObject {
            get { return lockedStateObject; }
        }

        /// <summary>
        /// Write-only switch. Each id in ContainedMarkers is parsed, ids that parse to null are
        /// skipped, and each found marker is activated or deactivated and sent OnMarkerEnabled in
        /// both cases. Only true touches placeables: it restores the ones recorded in
        /// disabledPlaceables and clears that list, skipping entries that have become null.
        /// </summary>
        private bool MarkersEnabled {
            set {
                var markers = Def.ContainedMarkers
                    .Select(markerId => MarkerParser.Parse(world, markerId))
                    .Where(marker => marker != null);
                foreach (var marker in markers) {
                    marker.Transform.gameObject.SetActive(value);
                    marker.Transform.BroadcastMessage("OnMarkerEnabled", null, SendMessageOptions.DontRequireReceiver);
                }

                if (value) {
                    foreach (var placeable in disabledPlaceables.Where(placeable => placeable != null)) {
                        placeable.MarkersEnabled = true;
                    }
                    disabledPlaceables.Clear();
                }
            }
        }

        /// <summary>
        /// Destroys the teaser GameObjects and nulls the array, so a second call does nothing.
        /// </summary>
        public void Dispose() {
            if (teasers != null) {
                foreach (var teaser in teasers) {
                    Object.Destroy(teaser.gameObject);
                }
                teasers = null;
            }
        }

        /// <summary>
        /// The tile state is requested right away when a TerrainGrid exists, but its Apply, the
        /// placeable instantiation, the marker changes and the teasers all wait until the caller
        /// applies the returned context. instantiationDelay is used only on the unlocked path.
        /// </summary>
        public IContext SetTerrainState(TerrainState state, float instantiationDelay = 0f) {
            var context = new EmptyContext();
            IContext tileContext = null;
            if (Grid.TerrainGrid != null) {
                tileContext = Grid.TerrainGrid.Model.SetTileStateByCells(Cells, state);
            }

            context.Applied += (sender, args) => {
                if (state == TerrainState.FullyLocked) {
                    if (tileContext != null) {
                        tileContext.Apply();
                    }
                    // The locked object is created only when none exists and the definition names
                    // an asset, so applying FullyLocked twice does not create a second one.
                    if (lockedStateObject == null && !string.IsNullOrEmpty(Def.LockedStateAssetId)) {
                        lockedStateObject = CreateLockedStateObject();
                    }
                    // Cells are passed in ascending order. The callback switches off each new
                    // placeable's markers and records it, so a later unlock can restore them.
                    Grid.InstantiatePlaceables(Cells.OrderBy(i => i).ToList(), FilterAllowedLockedRegionPlaceables, placeable => {
                        placeable.MarkersEnabled = false;
                        disabledPlaceables.Add(placeable);
                    });
                    MarkersEnabled = false;
                }
                else {
                    if (lockedStateObject != null) {
                        lockedStateObject.Destroy(false);
                        lockedStateObject = null;
                    }

                    // Tile apply, placeable instantiation and marker enabling are grouped into one
                    // action so that they run together, either at once or after the delay.
                    System.Action instantiate = () => {
                        if (tileContext != null) {
                            tileContext.Apply();
                        }
                        Grid.InstantiatePlaceables(Cells.OrderBy(i => i).ToList(), placeable => true, null);
                        MarkersEnabled = true;
                    };

                    // A delay of 0 or less runs the action at once; a positive delay goes through
                    // DelayedCallController.
                    if (instantiationDelay > 0f) {
                        Core.DelayedCallController.DelayCall(instantiationDelay, instantiate, false);
                    }
                    else {
                        instantiate();
                    }
                }
                // Runs as soon as the context is applied on both paths, even when the unlocked
                // instantiation is delayed.
                UpdateTeasers(state == TerrainState.FullyLocked);
            };
            return context;
        }

        /// <summary>
        /// Keeps placeables that have no definition or whose BuildingType is not "debris". As a
        /// result, debris is not instantiated while a region is fully locked.
        /// </summary>
        private static bool FilterAllowedLockedRegionPlaceables(PlaceableModel placeable) {
            var def = placeable.Def;
            return def == null || def.BuildingType != "debris";
        }

        /// <summary>
        /// Ids are built row by row as anchor + row * gridWidth + column. Nothing clamps them, so
        /// the anchor must be at least 4 columns from the right edge and 4 rows from the bottom for
        /// the block to stay as a 4x4 square inside the grid.
        /// </summary>
        private static List<int> GetBlockFromAnchor(int gridWidth, int anchorCellId) {
            var block = new List<int>();
            for (int row = 0; row < 4; row++) {
                for (int column = 0; column < 4; column++) {
                    block.Add(gridWidth * row + anchorCellId + column);
                }
            }
            return block;
        }

        /// <summary>
        /// An existing "teasers" child is reused, so regions on the same grid share one parent
        /// object.
        /// </summary>
        private static Transform GetTeaserParent(Component grid) {
            var parent = grid.transform.Find("teasers");
            if (parent == null) {
                parent = new GameObject("teasers").transform;
                parent.SetParent(grid.transform, false);
            }
            return parent;
        }

        /// <summary>
        /// Teasers are created only when visible and none exist, and destroyed only when hidden and
        /// some exist; the other two cases do nothing. Teasers whose marker is missing are filtered
        /// out. An empty result counts as having no teasers, so the next visible call tries again.
        /// </summary>
        private void UpdateTeasers(bool visible) {
            bool hasTeasers = teasers != null && teasers.Length > 0;
            if (hasTeasers && !visible) {
                foreach (var teaser in teasers) {
                    teaser.Destroy(false);
                }
                teasers = null;
            }
            else if (!hasTeasers && visible && Def.Teasers != null) {
                teasers = Def.Teasers
                    .Select(entry => CreateTeaser(entry))
                    .Where(teaser => Core.ObjectUtils.IsNotNull(teaser))
                    .ToArray();
            }
        }

        private Teaser CreateTeaser(RegionDef.TeaserEntryDef teaserDef) {
            IMarker marker = Grid.GetMarker(teaserDef.MarkerId);
            if (marker == null) {
                logger.Error("Missing marker with ID {0}; could not instantiate teaser object", new object[] { teaserDef.MarkerId });
                return null;
            }

            // The teaser is first parented to the marker with a reset transform so it takes the
            // marker's pose. It is then moved under TeaserParent with its world position kept.
            var teaser = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(teaserDef.AssetId).GetComponent<Teaser>();
            teaser.transform.SetParent(marker.Transform, false);
            Core.GameObjectUtils.ResetTransform(teaser.gameObject);
            teaser.transform.SetParent(TeaserParent, true);
            return teaser;
        }

        private LockedStateObject CreateLockedStateObject() {
            var lockedObject = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(Def.LockedStateAssetId).GetComponent<LockedStateObject>();
            lockedObject.transform.SetParent(Grid.transform, false);
            // Placed at the cell of the smallest anchor id. Min throws on an empty AnchorCellIds,
            // so a definition with a locked asset needs at least one anchor.
            lockedObject.transform.position = Grid.GetCellAtIndex(Def.AnchorCellIds.Min()).Position;
            return lockedObject;
        }
    }
}
