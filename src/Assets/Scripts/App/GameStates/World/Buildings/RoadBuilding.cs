/*
 * Draws a road tile whose sprite depends on which of its four neighbors are also roads. Init finds
 * the sprite renderer and starts an asynchronous load of the sprite list named by the placeable
 * model's ExtraData. When the load finishes, OnTilesetLoaded stores the list and runs
 * UpdateTileIndex, which packs the neighbor directions into a bitfield and maps it to a sprite
 * index through bitfieldToTileMap. UpdateTileIndex can also walk outward through connected roads
 * to refresh them. Placing a road turns its animator on and switches it off after a delay, and
 * Dispose clears the sprite and unloads the sprite list.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Kitty.GameStates.World.Buildings
{
	public class RoadBuilding : BaseRepeatableBuilding
	{
		// disable our animator 3 seconds after we've decided we're not placing roads.
		const float ANIMATOR_DISABLE_TIMER = 3f;

		const int DEFAULT_TILE_INDEX = 3;

		const int MAX_TILES = 16;

		/// <summary>
		/// Init expects a child with this name under extraPrefabsContainer and reads its
		/// SpriteRenderer.
		/// </summary>
		const string SPRITE_RENDERER_PATH = "RoadSprite";

		/// <summary>
		/// Stays null until the tileset load finishes, so UpdateTileView changes nothing before
		/// then.
		/// </summary>
		private SpriteList _spriteList;

		private SpriteRenderer _spriteRenderer;

		/// <summary>
		/// Each direction is its own bit, so a set of neighbors combines with OR; for example NORTH
		/// | EAST is 2 | 4 = 6, which maps to tile 13.
		/// </summary>
		[Flags]
		private enum DirectionBits
		{
			NORTH = 2,
			EAST = 4,
			SOUTH = 8,
			WEST = 16
		}

		private AssetLoadProxy _spriteListAssetLoadProxy;

		private DirectionBits tileIndexBitfield;

		// Having a dictionary that maps bitfields to specific tiles.
		private static Dictionary<int, int> bitfieldToTileMap = new Dictionary<int, int>(16)
		{
			{(int) (0), 3},
			{(int) (DirectionBits.WEST), 4},
			{(int) (DirectionBits.EAST), 1},
			{(int) (DirectionBits.EAST | DirectionBits.WEST), 7},
			{(int) (DirectionBits.SOUTH), 0},
			{(int) (DirectionBits.SOUTH | DirectionBits.WEST), 8},
			{(int) (DirectionBits.SOUTH | DirectionBits.EAST), 12},
			{(int) (DirectionBits.SOUTH | DirectionBits.EAST | DirectionBits.WEST), 10},
			{(int) (DirectionBits.NORTH), 5},
			{(int) (DirectionBits.NORTH | DirectionBits.WEST), 9},
			{(int) (DirectionBits.NORTH | DirectionBits.EAST), 13},
			{(int) (DirectionBits.NORTH | DirectionBits.EAST | DirectionBits.WEST), 14},
			{(int) (DirectionBits.NORTH | DirectionBits.SOUTH), 6},
			{(int) (DirectionBits.NORTH | DirectionBits.SOUTH | DirectionBits.WEST), 11},
			{(int) (DirectionBits.NORTH | DirectionBits.SOUTH | DirectionBits.EAST), 15},
			{(int) (DirectionBits.NORTH | DirectionBits.SOUTH | DirectionBits.EAST | DirectionBits.WEST), 2}
		};

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			var parent = extraPrefabsContainer.Find(SPRITE_RENDERER_PATH);

			_spriteRenderer = parent.GetComponent<SpriteRenderer>();

			// Get the sprites list
			_spriteListAssetLoadProxy =
				AssetManager.Instance.LoadAssetAsync(placeable.PlaceableModel.ExtraData, OnTilesetLoaded);

			if (isNewBuilding)
			{
				EnableAnimator(true);
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			if (_spriteRenderer != null)
			{
				_spriteRenderer.sprite = null;
			}

			_spriteRenderer = null;
			_spriteList = null;

			if (_spriteListAssetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(_spriteListAssetLoadProxy.LoadId);
			}

			_spriteListAssetLoadProxy = null;
		}

		public override void Placed()
		{
			EnableAnimator(true);

			base.Placed();

			DelayedCallController.DelayCall(ANIMATOR_DISABLE_TIMER, () => { EnableAnimator(false); });
		}

		/// <summary>
		/// Does nothing while Placeable or its Animator is null.
		/// </summary>
		private void EnableAnimator(bool enableAnimator)
		{
			if (this.Placeable != null && this.Placeable.Animator != null)
			{
				this.Placeable.Animator.enabled = enableAnimator;
			}
		}


		/// <summary>
		/// With updateNeighbors set, each neighbor road recurses into its own neighbors, so the
		/// whole connected road network is refreshed. evaluatedRoads is shared by every call in
		/// that walk, so each road runs once. Example: roads only to the north and south give NORTH
		/// | SOUTH = 10, which selects tile 6.
		/// </summary>
		public void UpdateTileIndex(bool updateNeighbors = false, HashSet<RoadBuilding> evaluatedRoads = null)
		{
			// Given our neighbors, reconstruct this into a 16 bit field.  This allows us to check for all possible tile
			// combinations with minimal branching logic or bitfield manipulation / understanding.
			tileIndexBitfield = 0;

			var neighbors = this.GetNeighborBuildings<RoadBuilding>(this);

			if (neighbors[NeighborIndex.North] != null)
			{
				tileIndexBitfield |= DirectionBits.NORTH;
			}

			if (neighbors[NeighborIndex.East] != null)
			{
				tileIndexBitfield |= DirectionBits.EAST;
			}

			if (neighbors[NeighborIndex.South] != null)
			{
				tileIndexBitfield |= DirectionBits.SOUTH;
			}

			if (neighbors[NeighborIndex.West] != null)
			{
				tileIndexBitfield |= DirectionBits.WEST;
			}

			int tileIndex;

			// All sixteen combinations of the four bits are keys, so this lookup succeeds for
			// every neighbor layout.
			if (bitfieldToTileMap.TryGetValue((int) tileIndexBitfield, out tileIndex))
			{
				UpdateTileView(tileIndex);
			}

			// Go around to each neighbor and update the tile bitfield for each neighbor.
			if (updateNeighbors)
			{
				if (evaluatedRoads == null)
				{
					evaluatedRoads = new HashSet<RoadBuilding>();
				}

				// Adding this road before visiting its neighbors stops a neighbor from recursing
				// straight back into it.
				evaluatedRoads.Add(this);

				for (var i = 0; i < neighbors.Length; ++i)
				{
					if (neighbors[i] != null && !evaluatedRoads.Contains(neighbors[i]))
					{
						neighbors[i].UpdateTileIndex(true, evaluatedRoads);
					}
				}
			}
		}

		/// <summary>
		/// Passing isNewBuilding means a freshly placed road also refreshes its connected roads,
		/// while any other road only sets its own sprite.
		/// </summary>
		private void OnTilesetLoaded(AssetLoadProxy assetLoadProxy)
		{
			_spriteList = AssetManager.Instance.Get<SpriteList>(placeable.PlaceableModel.ExtraData);
			UpdateTileIndex(isNewBuilding);
		}

		private void UpdateTileView(int tileIndex)
		{
			// Ignores out-of-range indices and calls made before the renderer or the sprite list
			// is available.
			if (_spriteRenderer != null && _spriteList != null && tileIndex >= 0 && tileIndex < _spriteList.Sprites.Length)
			{
				_spriteRenderer.sprite = _spriteList.Sprites[tileIndex];
			}
		}

		public override void UpdateView(bool updateNeighbors = false)
		{
			// The base update always gets false; neighbor refresh for roads goes through
			// UpdateTileIndex instead.
			base.UpdateView(false);

			UpdateTileIndex(updateNeighbors);
		}

		public RoadBuildingModel Model => model as RoadBuildingModel;
	}
}
