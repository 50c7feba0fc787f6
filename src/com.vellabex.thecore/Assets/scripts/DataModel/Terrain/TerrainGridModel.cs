using System.Linq;
using System.Collections;
using System.Collections.Generic;
using gs;
using gs.log;
using System;
using Kitty.Utils;
using gs.data;

namespace Kitty.DataModel.Terrain
{
	/// <summary>
	/// Grid of cells grouped into 2x2-cell tiles and 2x2-tile blocks. Types are set per block and
	/// persisted per block. States are set per block but kept per tile only.
	/// </summary>
	public class TerrainGridModel : BaseModel
	{
		public const int TILE_WIDTH_IN_CELLS = 2;
		public const int TILE_HEIGHT_IN_CELLS = 2;
		public const int BLOCK_WIDTH_IN_CELLS = TILE_WIDTH_IN_CELLS * 2;
		public const int BLOCK_HEIGHT_IN_CELLS = TILE_HEIGHT_IN_CELLS * 2;
		public const string SEED_CONFIG_KEY = "seed";
		public const string TYPES_CONFIG_KEY = "types";

		private static Logger logger = LoggerFactory.GetLogger<TerrainGridModel>();

		private readonly int seedConfig;

		// Each TILE consists of 2x2 cells.
		// Each Block consists of 2x2 tiles (4x4 cells)
		readonly GridTranslation cellsToTiles;
		readonly GridTranslation cellsToBlocks;

		// configuration we got from server, vec at the size of board_width * board_height
		readonly IList<int> terrainTypesConfig;

		// Per tile.
		int[] tileTypes;
		// Per tile.
		TerrainState[] tileStates;

		/// <summary>
		/// The empty delegate lets TilesChanged be raised without a null check.
		/// </summary>
		public event EventHandler<TilesChangedEventArgs> TilesChanged = delegate { };

		/// <summary>
		/// Occurs after the new tile type and state were applied and the corresponding event was raised
		/// </summary>
		public class TilesChangedEventArgs : EventArgs, IContext
		{
			private EventHandler applied;
			private bool alreadyApplied;

			public event EventHandler Applied
			{
				add
				{
					applied += value;

					if (alreadyApplied)
					{
						// subscribing after it was applied - invoke the handler right away
						value(this, EventArgs.Empty);
					}
				}
				remove
				{
					applied -= value;
				}
			}

			public TilesChangedEventArgs(IEnumerable<int> tileIndices)
			{
				TileIndices = tileIndices;
			}

			public IEnumerable<int> TileIndices { get; private set; }

			public void Apply()
			{
				// The flag is set before invoking, so a handler subscribing during Apply runs
				// immediately instead of being missed.
				alreadyApplied = true;
				if (applied != null)
				{
					applied(this, EventArgs.Empty);
				}
			}
		}

		public TerrainGridModel(int heightInCells, int widthInCells, IDictionary<string, object> config, IDictionary<string, object> state)
		{
			this.configData = config;
			this.stateData = state;

			// Some data should be attained from the configData.
			seedConfig = (int)Config.Get<long>(SEED_CONFIG_KEY);
			// Server numbers arrive boxed. Convert.ToInt32 throws if one exceeds int range. The
			// list is indexed by block index, so it needs an entry per block.
			int[] configTypes = Config.Get<IList<object>>(TYPES_CONFIG_KEY)
				.Select(Convert.ToInt32)
				.ToArray();

			terrainTypesConfig = configTypes;

			// Both translations must exist before CacheTileTypes, which uses them.
			cellsToTiles = new GridTranslation(widthInCells, heightInCells, TILE_WIDTH_IN_CELLS, TILE_HEIGHT_IN_CELLS);
			cellsToBlocks = new GridTranslation(widthInCells, heightInCells, BLOCK_WIDTH_IN_CELLS, BLOCK_HEIGHT_IN_CELLS);

			// cache data for better performance using indexers.
			tileTypes = CacheTileTypes(cellsToTiles.CoarseWidth, cellsToTiles.CoarseHeight);
			// Every tile starts at the default TerrainState.
			tileStates = new TerrainState[cellsToTiles.CoarseWidth * cellsToTiles.CoarseHeight];
		}

		public int Width
		{
			get
			{
				return cellsToTiles.CoarseWidth;
			}
		}

		public int Height
		{
			get
			{
				return cellsToTiles.CoarseHeight;
			}
		}

		public int Seed
		{
			get
			{
				return seedConfig;
			}
		}

		public int[] TileTypes
		{
			get
			{
				return tileTypes;
			}
		}

		public TerrainState[] TileStates
		{
			get
			{
				return tileStates;
			}
		}

		/// <summary>
		/// Gets whether the tile index is the block's top-left tile
		/// </summary>
		/// <returns>whether the tile index is the block's top-left tile</returns>
		/// <param name="tileIndex">Tile index.</param>
		public bool IsTileIndexABlockRoot(int tileIndex)
		{
			// Maps the tile to its block, then back to that block's root tile. Only the root maps
			// back to itself.
			return tileIndex == GridTranslation.CrossTranslateRootCoarseIndex(
				GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, cellsToTiles, cellsToBlocks), cellsToBlocks, cellsToTiles);
		}

		/// <summary>
		/// Sets whole blocks to have the same terrain type
		/// </summary>
		/// <param name="cellIndex">Cell index within the block</param>
		/// <param name="type">the terrain type to use</param>
		public IContext SetTypeByCell(int cellIndex, int type)
		{
			return SetTypeByBlock(cellsToBlocks.FineIndexToCoarseIndex(cellIndex), type);
		}


		/// <summary>
		/// Sets whole blocks to have the same terrain type
		/// </summary>
		/// <param name="tileIndex">Tile index within the block</param>
		/// <param name="type">the terrain type to use</param>
		public IContext SetTypeByTile(int tileIndex, int type)
		{
			return SetTypeByBlock(GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, cellsToTiles, cellsToBlocks), type);
		}

		/// <summary>
		/// Sets whole blocks to have the same terrain type
		/// </summary>
		/// <param name="blockIndex">Block index within the grid</param>
		/// <param name="type">the terrain type to use</param>
		public IContext SetTypeByBlock(int blockIndex, int type)
		{
			// Every tile of the block gets the type, keeping tileTypes uniform within a block.
			int[] tileIndices = GridTranslation.CrossTranslateCoarseIndex(blockIndex, cellsToBlocks, cellsToTiles).ToArray();

			// Update the cached values for better performance when accessing by indexing.
			foreach (int i in tileIndices)
			{
				tileTypes[i] = type;
			}

			// update the model state data
			SetStateProperty(BlockIndexToStatePath(blockIndex), type, terrainTypesConfig[blockIndex].Equals);

			// Neighbors are included in the event because their matching flags depend on this
			// tile.
			return InvalidateTiles(tileIndices);
		}

		/// <summary>
		/// Sets whole blocks to have the same terrain type
		/// </summary>
		/// <param name="cellIndices">Cell indices within the block</param>
		/// <param name="state">the terrain state to use</param>
		public IContext SetTileStateByCells(IEnumerable<int> cellIndices, TerrainState state)
		{
			return SetTileStateByBlocks(cellsToBlocks.FineIndicesToCoarseIndices(cellIndices), state);
		}


		/// <summary>
		/// Sets whole blocks to have the same terrain state
		/// </summary>
		/// <param name="tileIndices">Tile indices within the block</param>
		/// <param name="state">the terrain state to use</param>
		public IContext SetTileStateByTiles(IEnumerable<int> tileIndices, TerrainState state)
		{
			return SetTileStateByBlocks(GridTranslation.CrossTranslateCoarseIndices(tileIndices, cellsToTiles, cellsToBlocks), state);
		}

		/// <summary>
		/// Sets whole blocks to have the same terrain state
		/// </summary>
		/// <param name="blockIndex">Block indices within the grid</param>
		/// <param name="state">the terrain state to use</param>
		public IContext SetTileStateByBlocks(IEnumerable<int> blockIndices, TerrainState state)
		{
			// Unlike types, states are written only to tileStates and never to state data.
			int[] tileIndices = GridTranslation.CrossTranslateCoarseIndices(blockIndices, cellsToBlocks, cellsToTiles).ToArray();

			// Update the cached values for better performance when accessing by indexing.
			foreach (int i in tileIndices)
			{
				logger.Info("Setting tile index {0} state to {1}", i, state);
				tileStates[i] = state;
			}

			return InvalidateTiles(tileIndices);
		}

		/// <summary>
		/// Gets all the neighbors of a given index by their flags.
		/// </summary>
		/// <returns>The neighbors.</returns>
		/// <param name="index">Index.</param>
		public IEnumerable<NeighborFlags> GetNeighbors(int index)
		{
			foreach (NeighborFlags neighbor in AllNeighbors)
			{
				// RelativeTileIndex gives 0 when the neighbor would fall off the grid, so
				// relativeIndex == index means no neighbor.
				int relativeIndex = index + RelativeTileIndex(index, neighbor);
				if ((index != relativeIndex) && TileIndexIsValid(relativeIndex))
				{
					yield return neighbor;
				}
			}

			yield break;
		}

		/// <summary>
		/// Gets all the neighbor indices of a given index.
		/// </summary>
		/// <returns>The neighbors.</returns>
		/// <param name="index">Index.</param>
		public IEnumerable<int> GetNeighborIndices(int index)
		{
			return GetNeighbors(index).Select(neighbor => index + RelativeTileIndex(index, neighbor));
		}

		/// <summary>
		/// Returns a list of flags for the neighbors matching the given one.
		/// Flags are raised for cells that are either of the terrain type,
		/// OR (whether the cell is taken to be of the terrain type or not) are cells that don't exist in the grid.
		/// (meaning the cell is out of bounds of the grid, the user might think of the index as "cyclic" or "wrapped around",
		/// that is not in the current implementation).
		/// </summary>
		/// <returns>The matching neighbors</returns>
		/// <param name="index">Index.</param>
		public NeighborFlags GetMatchingNeighbors(int index)
		{
			NeighborFlags ret = NeighborFlags.None;
			int type = tileTypes[index];
			TerrainState state = tileStates[index];

			foreach (NeighborFlags neighbor in AllNeighbors)
			{
				int relativeIndex = index + RelativeTileIndex(index, neighbor);

				// invalid indices are always matching.
				// When state is None then type is relevant, otherwise zero state means non-decorable.
				if ((index == relativeIndex) ||
					(tileStates[relativeIndex] == state && (state != TerrainState.None || tileTypes[relativeIndex] == type)))
				{
					ret |= neighbor;
				}
			}

			return ret;
		}

		#region helper methods

		// This function gives us a cached version for efficient index based retrieval.
		private int[] CacheTileTypes(int width, int height)
		{
			int[] cacheData = new int[width * height];

			int tileIndex = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Each tile takes the type of its block. A stored state value overrides the
					// config value.
					int blockIndex = GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, cellsToTiles, cellsToBlocks);
					int type = HasStateData ? 
						State.Opt(BlockIndexToStatePath(blockIndex), terrainTypesConfig[blockIndex]) : terrainTypesConfig[blockIndex];
					
					// cache it.
					cacheData[tileIndex] = type;
					tileIndex++;
				}
			}

			return cacheData;
		}

		/// <summary>
		/// Row-major offset to the neighbor in the given direction, or 0 at an edge. With width 5,
		/// index 7 gives North -5 (tile 2) and Northeast -4 (tile 3). Index 4 gives East 0.
		/// </summary>
		private int RelativeTileIndex(int index, NeighborFlags direction)
		{
			int tilesInTheWidth = cellsToTiles.CoarseWidth;
			int tilesInTheHeight = cellsToTiles.CoarseHeight;

			switch (direction)
			{
				case NeighborFlags.East:
					return ((index % tilesInTheWidth) == tilesInTheWidth - 1) ? 0 : 1;
				case NeighborFlags.Northeast:
					return ((index % tilesInTheWidth) == tilesInTheWidth - 1 || index < tilesInTheWidth) ? 0 : -1 * tilesInTheWidth + 1;
				case NeighborFlags.North:
					return (index < tilesInTheWidth) ? 0 : -1 * tilesInTheWidth;
				case NeighborFlags.Northwest:
					return ((index % tilesInTheWidth) == 0 || index < tilesInTheWidth) ? 0 : -1 * tilesInTheWidth - 1;
				case NeighborFlags.West:
					return ((index % tilesInTheWidth) == 0) ? 0 : -1;
				case NeighborFlags.Southwest:
					return ((index % tilesInTheWidth) == 0 || index >= (tilesInTheWidth * (tilesInTheHeight - 1))) ? 0 : tilesInTheWidth - 1;
				case NeighborFlags.South:
					return (index >= (tilesInTheWidth * (tilesInTheHeight - 1))) ? 0 : tilesInTheWidth;
				case NeighborFlags.Southeast:
					return ((index % tilesInTheWidth) == tilesInTheWidth - 1 || index >= (tilesInTheWidth * (tilesInTheHeight - 1))) ? 0 : tilesInTheWidth + 1;
				default:
					return 0;
			}
		}

		private bool TileIndexIsValid(int index)
		{
			return (index >= 0) && index < (cellsToTiles.CoarseHeight * cellsToTiles.CoarseWidth);
		}

		private string BlockIndexToStatePath(int blockIndex)
		{
			// Key for a block's stored type, e.g. block 7 is stored under "b7". CacheTileTypes
			// reads the same key.
			return "b" + blockIndex;
		}

		// Raises the event and creates an appropriate context.
		private IContext InvalidateTiles(int[] tileIndices)
		{
			// Distinct removes neighbors shared by adjacent changed tiles. The query is deferred
			// and is recomputed on each enumeration of TileIndices.
			var args = new TilesChangedEventArgs(tileIndices.
				Concat(tileIndices.
					SelectMany(tileIndex => GetNeighborIndices(tileIndex)))
				.Distinct());
			TilesChanged(this, args);

			return args;
		}
		#endregion

		#region public static iterators
		public static IEnumerable<NeighborFlags> AllNeighbors
		{
			get
			{
				// Doubles from East up to Southeast, so every direction must be a single bit
				// within that range.
				for (NeighborFlags neighbor = NeighborFlags.East; neighbor <= NeighborFlags.Southeast; neighbor = (NeighborFlags)((int)neighbor << 1))
				{
					yield return neighbor;
				}
			}
		}
		#endregion
	}
}
