using Kitty.DataModel.Terrain;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Terrain
{
    /// <summary>
    /// Responsible for instantiation and management of a grid of <see cref="TerrainTile"/>s.
    /// </summary>
    public class TerrainGrid : MonoBehaviour
    {
        /// <summary>
        /// GetCenterOffset uses these sizes, while CreateTileGameObject spaces tiles with the
        /// literal 2.0, so both must agree.
        /// </summary>
        public const float TILE_WIDTH_UNITS = 2.0f;
        public const float TILE_HEIGHT_UNITS = 2.0f;
        /// <summary>
        /// Arguments are column, row and tile index. For example, row 1, column 3 in a width-4 grid
        /// gives tile_3,1_7.
        /// </summary>
        public const string TILE_NAME_FORMAT = "tile_{0},{1}_{2}";

        #region Private Members

        [SerializeField]
        private TerrainTile terrainTileTemplate;
        private TerrainTile[] tiles;

        private TerrainGridModel model;
        private Vector2[][] doodadOffsets;
        private int[] doodadOrderSeeds;

        #endregion


        #region Properties

        public TerrainTile TerrainTileTemplate
        {
            get { return terrainTileTemplate; }
            set { terrainTileTemplate = value; }
        }

        public TerrainGridModel Model
        {
            get { return model; }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Tiles are built and filled before subscribing, so change events only ever touch tiles
        /// that exist.
        /// </summary>
        public void Init(TerrainGridModel model)
        {
            this.model = model;

            InstantiateTiles();
            InitializeTiles();

            model.TilesChanged += OnTilesChanged;
        }

        #endregion

        
        #region Instantiation

        /// <summary>
        /// Tiles are stored row-major: index = y * Width + x. This matches the order of
        /// model.TileTypes.
        /// </summary>
        private void InstantiateTiles()
        {
            // Cache essential grid stats
            tiles = new TerrainTile[model.Width * model.Height];
            Vector3 centerOffset = GetCenterOffset(model.Width, model.Height);

            // Populate doodads onto the terrain
            DoodadConfig config = TerrainManager.DoodadConfig;
            doodadOffsets = new Vector2[tiles.Length][];
            doodadOrderSeeds = new int[tiles.Length];

            // Cache and set random state to a constant state for pseudo-random
            Random.State randomState = Random.state;
            Random.InitState(model.Seed);

            int tileIndex = 0;
            for (int y = 0; y < model.Height; ++y)
            {
                for (int x = 0; x < model.Width; ++x)
                {
                    GameObject tileInst = CreateTileGameObject(terrainTileTemplate.gameObject, transform, y, x, tileIndex, centerOffset);
                    TerrainTile tileComponent = tileInst.GetComponent<TerrainTile>();
                    tiles[tileIndex] = tileComponent;

                    // Determine the number of doodads to populate on this tile
                    float perlinVal = Mathf.PerlinNoise(x * config.NoiseOffsetMultiplier, y * config.NoiseOffsetMultiplier);
                    // Below the cutoff a tile gets no doodads. Above it the count scales from 1 up
                    // to Max+1 at a noise of 1.0. For example, cutoff 0.5, max 4 and noise 0.75
                    // give (0.25 / 0.5 * 4) + 1 = 3.
                    int newSize = (perlinVal >= config.DensityCutoff)
                        ? (int)((perlinVal - config.DensityCutoff) / (1f - config.DensityCutoff) * config.MaxDoodadsPerTile) + 1
                        : 0;

                    // Resize the offset array to match and choose random offset values for each doodad on this tile
                    doodadOffsets[tileIndex] = new Vector2[newSize];
                    for (int i = 0; i < newSize; ++i)
                    {
                        doodadOffsets[tileIndex][i] = new Vector2(Random.value, Random.value);
                    }

                    // Choose a pseudo random number that identifies the sorting order of the doodads on this tile
                    doodadOrderSeeds[tileIndex] = Random.Range(int.MinValue, int.MaxValue);

                    ++tileIndex;
                }
            }

            // Restore the random state
            Random.state = randomState;
        }

        /// <summary>
        /// model.TileTypes and GetMatchingNeighbors must cover every index below tiles.Length.
        /// </summary>
        private void InitializeTiles()
        {
            int[] types = model.TileTypes;

            for (int i = 0; i < tiles.Length; ++i)
            {
                tiles[i].TerrainIndex = types[i];
                tiles[i].MatchingNeighbors = model.GetMatchingNeighbors(i);
                tiles[i].DoodadOffsets = doodadOffsets[i];
                tiles[i].DoodadOrderSeed = doodadOrderSeeds[i];
            }
        }

        /// <summary>
        /// Tiles update only when this change's Applied event fires, and they read the model arrays
        /// as they are at that moment. Doodad data is not regenerated on change.
        /// </summary>
        private void OnTilesChanged(object sender, TerrainGridModel.TilesChangedEventArgs e)
        {
            e.Applied += (_, __) => {
                int[] types = model.TileTypes;
                TerrainState[] states = model.TileStates;

                foreach (int tileIndex in e.TileIndices)
                {
                    tiles[tileIndex].TerrainIndex = types[tileIndex];
                    tiles[tileIndex].MatchingNeighbors = model.GetMatchingNeighbors(tileIndex);
                    tiles[tileIndex].State = states[tileIndex];
                }
            };
        }

        #endregion


        #region Utility

        /// <summary>
        /// Creates a tile based off the provided prefab.
        /// </summary>
        public static GameObject CreateTileGameObject(GameObject prefab, Transform parentTransform, int row, int column, int tileIndex, Vector3 centerOffset)
        {
            GameObject instance = Core.ObjectManager.Instantiate(prefab);
            instance.name = string.Format(TILE_NAME_FORMAT, column, row, tileIndex);
            instance.transform.SetParent(parentTransform);
            // Columns run along +x and rows along -z, 2 units apart, then everything is shifted by
            // centerOffset.
            instance.transform.localPosition = new Vector3(column * 2.0f, 0, -1.0f * row * 2.0f) - centerOffset;
            instance.SetActive(true);

            return instance;
        }

        /// <summary>
        /// Calculates the value that is added to world positions to center the grid on the origin.
        /// </summary>
        /// <param name="widthInTiles">The width in tiles.</param>
        /// <param name="heightInTiles">The height in tiles.</param>
        /// <returns>A center offset world position.</returns>
        public static Vector3 GetCenterOffset(float widthInTiles, float heightInTiles)
        {
            // The extra 1 is half a tile, so tile centres sit symmetrically around the origin. For
            // example, width 4 and height 3 give (3, 0, -2), which places tile (0,0) at (-3, 0, 2)
            // and tile (3,2) at (3, 0, -2).
            return new Vector3(
                (widthInTiles * TILE_WIDTH_UNITS / 2f) - 1f,
                0,
                -1f * (heightInTiles * TILE_HEIGHT_UNITS / 2f) + 1f);
        }

        #endregion
    }
}
