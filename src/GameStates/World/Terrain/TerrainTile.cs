using System.Collections.Generic;
using Kitty.DataModel.Terrain;
using UnityEngine;

namespace Kitty.GameStates.World.Terrain {
    /// <summary>
    /// Renders one terrain tile. It chooses a TerrainSet, then an entry by neighbor mask, and sets
    /// the base sprite, the y rotation, the doodad sprites and an optional sub-object. Every
    /// property setter calls Refresh when its value changes, so setting several properties rebuilds
    /// the tile several times. Doodad renderers are kept in a list that grows or shrinks to the
    /// needed count and is reused. A sub-object is kept per set so that it is not replaced on each
    /// refresh.
    /// </summary>
    public class TerrainTile : MonoBehaviour {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<TerrainTile>();

        [SerializeField] private SpriteRenderer baseSpriteRenderer;
        [SerializeField] private SpriteRenderer floodSpriteRenderer;
        [SerializeField] private Transform doodadRoot;

        private NeighborFlags matchingNeighbors;
        private Vector2[] doodadOffsets;
        private int doodadOrderSeed;
        private TerrainState state;
        private bool showSubObjects;
        /// <summary>
        /// -1 means no terrain set; without a nonzero state, Refresh then hides the base sprite.
        /// </summary>
        private int terrainIndex = -1;
        private List<SpriteRenderer> doodadSprites = new List<SpriteRenderer>();
        private Dictionary<TerrainSet, TerrainTileSubObject> subObjects = new Dictionary<TerrainSet, TerrainTileSubObject>();

        public int TerrainIndex {
            get { return terrainIndex; }
            set {
                if (terrainIndex != value) {
                    terrainIndex = value;
                    Refresh();
                }
            }
        }

        public NeighborFlags MatchingNeighbors {
            get { return matchingNeighbors; }
            set {
                if (matchingNeighbors != value) {
                    matchingNeighbors = value;
                    Refresh();
                }
            }
        }

        public Vector2[] DoodadOffsets {
            get { return doodadOffsets; }
            set {
                // Arrays are compared by reference, so changing the elements of the current array
                // in place does not trigger a refresh.
                if (doodadOffsets != value) {
                    doodadOffsets = value;
                    Refresh();
                }
            }
        }

        public int DoodadOrderSeed {
            get { return doodadOrderSeed; }
            set {
                if (doodadOrderSeed != value) {
                    doodadOrderSeed = value;
                    Refresh();
                }
            }
        }

        public TerrainState State {
            get { return state; }
            set {
                if (state != value) {
                    state = value;
                    Refresh();
                }
            }
        }

        public bool ShowSubObjects {
            get { return showSubObjects; }
            set {
                if (showSubObjects != value) {
                    showSubObjects = value;
                    Refresh();
                }
            }
        }

        public void Refresh() {
            TerrainSet terrainSet;
            // A nonzero state takes precedence and uses that state's special set; otherwise
            // terrainIndex picks from TerrainSets. With no matching neighbors, neither branch is
            // taken.
            if (matchingNeighbors != 0 && state != 0) {
                terrainSet = Kitty.Managers.TerrainManager.GetSpecialTerrainSet(state);
            }
            else if (matchingNeighbors != 0 && terrainIndex >= 0) {
                terrainSet = Kitty.Managers.TerrainManager.TerrainSets[terrainIndex];
            }
            else {
                // Only the base sprite is hidden; existing doodads and sub-objects stay as they
                // were.
                baseSpriteRenderer.gameObject.SetActive(false);
                return;
            }

            TerrainSet.Entry entry = terrainSet.GetEntryByNeighbors(matchingNeighbors);
            if (entry == null) {
                logger.Error("No terrain entry in set {0} for neighbors {1} ({2})", new object[] { terrainSet.name, matchingNeighbors, (int)matchingNeighbors });
                // The tile keeps its previous sprite, rotation and doodads.
                return;
            }

            Sprite[] baseSprites = entry.BaseSprites;
            // The base sprite is chosen with UnityEngine.Random on every refresh, so any property
            // change can give the tile a different variant. The entry needs at least one base
            // sprite.
            Sprite tileSprite = baseSprites[UnityEngine.Random.Range(0, baseSprites.Length)];

            Vector3 angles = transform.localEulerAngles;
            // Rotation 0-3 maps to quarter turns about y; any other value keeps the current y
            // angle.
            switch (entry.Rotation) {
                case 0:
                    angles.y = 0f;
                    break;
                case 1:
                    angles.y = 90f;
                    break;
                case 2:
                    angles.y = 180f;
                    break;
                case 3:
                    angles.y = 270f;
                    break;
            }
            transform.localEulerAngles = angles;

            baseSpriteRenderer.sprite = tileSprite;
            baseSpriteRenderer.gameObject.SetActive(true);

            RefreshDoodads(entry, tileSprite);
            RefreshSubObjects(terrainSet);
        }

        private void RefreshDoodads(TerrainSet.Entry terrainEntry, Sprite tileSprite) {
            // The count is the smaller of the sprite and offset counts, and zero when either array
            // or doodadRoot is missing.
            int doodadCount = terrainEntry.DoodadSprites != null && doodadOffsets != null && doodadRoot != null
                ? System.Math.Min(terrainEntry.DoodadSprites.Length, doodadOffsets.Length)
                : 0;

            if (doodadCount > 0) {
                // Seeded with DoodadOrderSeed, so the same seed always gives the same order. Each
                // position is swapped with a random index over the whole copy, and the entry's own
                // array is left untouched.
                var rng = new System.Random(doodadOrderSeed);
                var shuffled = new Sprite[terrainEntry.DoodadSprites.Length];
                System.Array.Copy(terrainEntry.DoodadSprites, shuffled, shuffled.Length);
                for (int i = 0; i < shuffled.Length; i++) {
                    int swapIndex = rng.Next(shuffled.Length);
                    Sprite temp = shuffled[i];
                    shuffled[i] = shuffled[swapIndex];
                    shuffled[swapIndex] = temp;
                }

                // Only renderers beyond those already in the list are created; they draw on the
                // UnderFog layer at order -2.
                for (int i = doodadSprites.Count; i < doodadCount; i++) {
                    var doodad = new GameObject("doodad");
                    doodad.layer = doodadRoot.gameObject.layer;
                    doodad.transform.SetParent(doodadRoot, false);
                    var spriteRenderer = doodad.AddComponent<SpriteRenderer>();
                    spriteRenderer.sortingLayerName = "UnderFog";
                    spriteRenderer.sortingOrder = -2;
                    doodadSprites.Add(spriteRenderer);
                }

                for (int i = 0; i < doodadCount; i++) {
                    doodadSprites[i].sprite = shuffled[i];
                    // Offsets are fractions from 0 to 1 within the tile sprite's bounds, shrunk so
                    // that doodads stay inside them. Bounds.Expand adds to the size, so with tile
                    // x from -1 to 1 and doodad extents of 0.5 the area becomes -0.75 to 0.75. An
                    // offset of 0.5 then gives x = 0.
                    Bounds area = tileSprite.bounds;
                    Bounds doodadBounds = shuffled[i].bounds;
                    area.Expand(-1f * doodadBounds.extents);
                    doodadSprites[i].transform.localPosition = new Vector3(
                        Mathf.Lerp(area.min.x, area.max.x, doodadOffsets[i].x),
                        Mathf.Lerp(area.min.y, area.max.y, doodadOffsets[i].y),
                        0f);
                }
            }

            // Renderers beyond the new count are destroyed and removed from the list.
            if (doodadSprites.Count > doodadCount) {
                for (int i = doodadCount; i < doodadSprites.Count; i++) {
                    Destroy(doodadSprites[i].gameObject);
                }
                doodadSprites.RemoveRange(doodadCount, doodadSprites.Count - doodadCount);
            }
        }

        private void RefreshSubObjects(TerrainSet terrainSet) {
            // When sub-objects are on and one already exists for this set, it is kept. Otherwise
            // all are destroyed, and one is created if sub-objects are on. Turning them off or
            // changing the set therefore replaces or clears them.
            if (showSubObjects && subObjects.ContainsKey(terrainSet)) {
                return;
            }

            foreach (var subObject in subObjects.Values) {
                subObject.Destroy(false);
            }
            subObjects.Clear();

            if (showSubObjects) {
                // Null when the set has no sub-object prefabs; the dictionary then stays empty.
                TerrainTileSubObject subObject = terrainSet.InstantiateSubObject(null);
                if (subObject != null) {
                    subObject.transform.SetParent(transform, false);
                    Core.GameObjectUtils.ResetTransform(subObject.gameObject);
                    subObjects[terrainSet] = subObject;
                }
            }
        }

        private void Awake() {
            // The flood renderer starts hidden.
            floodSpriteRenderer.gameObject.SetActive(false);
        }
    }
}
