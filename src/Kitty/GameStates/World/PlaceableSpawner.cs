/*
 * Runs one spawner at runtime: it wraps a saved spawner model, creates one PlaceableSpawnerItem
 * per item model, and reacts to the items' timer and collection events. When an item's spawn timer
 * ends, the spawner checks the active-item cap and rolls the spawn chance. If both pass, it
 * creates a placeable on a free anchor cell, near a chosen marker when the def lists markers,
 * records the placeable's id on the item and starts the item's time-to-live timer; each failure
 * restarts the respawn timer instead. Expired items lose their placeable, and enough collections
 * make the manager destroy the whole spawner.
 */
using UnityEngine;
using System.Collections.Generic;
using gs;
using gs.log;
using Core;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.GameStates.World 
{
	public class PlaceableSpawner 
	{
		private string id;
		private PlaceableSpawnerModel spawnerModel;
		private List<PlaceableSpawnerItem> spawnerItems = new List<PlaceableSpawnerItem>();
		private gs.log.Logger logger = LoggerFactory.GetLogger<PlaceableSpawner>();
		
		public PlaceableSpawner() { }
		
		/// <summary>
		/// Init subscribes to each item's events before calling that item's Init, so any event
		/// raised during item setup already reaches these handlers.
		/// </summary>
		public void Init(PlaceableSpawnerModel spawnerModel)
		{
			this.spawnerModel = spawnerModel;
			CreateSpawnerItems();
		}
		
		/// <summary>
		/// Unsubscribes the same three handlers that CreateSpawnerItems added, then disposes each
		/// item; it does not call DestroyActivePlaceables.
		/// </summary>
		public void Dispose()
		{
			foreach(var spawnerItem in spawnerItems)
			{
				spawnerItem.SpawnItemTTLTimeUpEvent -= OnSpawnItemTTLTimeUp;
				spawnerItem.SpawnTimeUpEvent -= OnSpawnItemSpawnTimeUp;
				spawnerItem.SpawnItemCollectedEvent -= OnSpawnItemCollected;
				spawnerItem.Dispose();
			}
			
			spawnerItems.Clear();
		}

		private void CreateSpawnerItems()
		{
			foreach(var itemModel in spawnerModel.SpawnItemModels)
			{
				var newSpawnerItem = new PlaceableSpawnerItem(itemModel);
				spawnerItems.Add(newSpawnerItem);
			}
			
			foreach(var spawnerItem in spawnerItems)
			{
				spawnerItem.SpawnItemTTLTimeUpEvent += OnSpawnItemTTLTimeUp;
				spawnerItem.SpawnTimeUpEvent += OnSpawnItemSpawnTimeUp;
				spawnerItem.SpawnItemCollectedEvent += OnSpawnItemCollected;
				spawnerItem.Init();
			}
		}
		
		public bool CanSpawnItems()
		{
			// An item counts as active while its model holds a placeable id.
			return CurrentActiveItemsCount < MaxActiveItemsAllowed;
		}
		
		private bool ShouldSpawnItem(PlaceableSpawnerItem spawnerItem)
		{
			// A roll from 0 to 99 is compared with base percent plus delta: with 20 percent and a
			// delta of 15, rolls 0 to 34 spawn, a 35 percent chance, and a sum of 100 or more
			// always passes.
			return UnityEngine.Random.Range(0, 100) < (spawnerModel.SpawnerDef.SpawnChancePercent + spawnerItem.SpawnerItemModel.SpawnChanceDelta);
		}
		
		public void DestroyActivePlaceables()
		{
			foreach(var spawnerItem in spawnerItems)
			{
				// Only items that hold a placeable id are touched, and the id itself is not
				// cleared here.
				if(!string.IsNullOrEmpty(spawnerItem.SpawnerItemModel.PlaceableId))
				{
					PlaceableManager.DestroyPlaceable(spawnerItem.SpawnerItemModel.PlaceableId);
					spawnerItem.DestroyTimer();
				}
			}
		}
		
		/// <summary>
		/// Returns false when the placeable cannot be created or placed. On success placeableGUID
		/// is the new model's id and selectedMarkerId is the marker used, or null when the def
		/// lists no markers.
		/// </summary>
		private bool SpawnPlaceable(PlaceableSpawner spawner, out string placeableGUID, out string selectedMarkerId)
		{
			placeableGUID = null;
			selectedMarkerId = null;
			
			if(spawner.SpawnerDef.MarkerIds.Length > 0)
			{
				// The marker choice skips markers already held by any live spawner's items.
				selectedMarkerId = PlaceableSpawnerManager.GetSpawnMarkerId(this);
			}
			
			// Get new placeable def
			var placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(spawner.SpawnerDef.BuildingId);
			
			// Create the placeable
			Placeable placeable;
			PlaceableModel placeableModel;
			PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);
			if(placeable == null)
			{
				logger.Error("Placeable {0} could not be created", spawner.SpawnerDef.BuildingId);
				return false;
			}
			placeable.Init(placeableModel);
			
			// Find a valid anchor cell to spawn the placeable
			if(!FindSpawnLocation(placeable, selectedMarkerId))
			{
				// A placeable that was created but not placed is removed from the manager, from
				// its grid and from the scene.
				DestroyPlaceable(placeable);
				logger.Error("Failed to find spawn location for building with ID {0}", spawner.SpawnerDef.BuildingId);
				return false;
			}
			
			// add loot table
			if(!string.IsNullOrEmpty(spawner.SpawnerDef.LootTableId))
			{
				// The loot table id is stored in the placeable's instance data under
				// "debrisclearloot".
				placeable.PlaceableModel.SetInstanceData<string>("debrisclearloot", spawner.SpawnerDef.LootTableId);
			}
			
			placeableGUID = placeableModel.Id;
			return true;
		}
		
		/// <summary>
		/// Without a marker, grids are tried in the order GetAllGrids returns them and the first
		/// random free anchor wins. With a marker, the anchor closest to the marker's cell in the
		/// grid containing it is used, ignoring region rules. Returns false if no anchor is found
		/// or the edit is not confirmed.
		/// </summary>
		private bool FindSpawnLocation(Placeable placeable, string markerId)
		{
			int anchorCellIndex = -1;
			
			// if not marker is given, find a random restricted position with an anchor
			Grid spawnGrid = null;
			if(string.IsNullOrEmpty(markerId))
			{
				foreach(var grid in WorldManager.CurrentWorld.GetAllGrids())
				{
					anchorCellIndex = grid.GetRandomAvailableAnchorCellIndex(placeable);
					if(anchorCellIndex >= 0) 
					{
						spawnGrid = grid;
						break;
					}
				}
			}
			// otherwise, find a restricted position with a marker and an anchor to match
			else
			{
				// use the marker to get a grid index
				IMarker spawnMarker = MarkerParser.Parse(WorldManager.CurrentWorld, markerId);
				if(spawnMarker == null)
				{
					logger.Debug("Failed to find a marker with ID {0}", markerId);
					return false;
				}
				spawnGrid = WorldManager.CurrentWorld.GetGridContainingPosition(spawnMarker.Transform.position);
				if(spawnGrid == null)
				{
					logger.Debug("Failed to find a grid containing position {0}", spawnMarker.Transform.position);
					return false;
				}
				
				// find an anchor closest to the marker
				anchorCellIndex = spawnGrid.GetClosestAvailableAnchorCellIndex(placeable, spawnGrid.GetCellIndexAtWorldPosition(spawnMarker.Transform.position), PlaceableValidityFlags.IgnoreRegion);
			}
			
			// no place was found
			if(anchorCellIndex < 0)
			{
				logger.Debug("Failed to find an anchor suitable to fit the placeable");
				return false;
			}
			
			// edit placeable to make sure it fits on an anchor
			placeable.Editing = true;
			placeable.ParentGrid = spawnGrid;
			placeable.AnchorCellIndex = anchorCellIndex;
			placeable.CachedTransform.position = spawnGrid.GetSnappedPlaceablePosition(placeable);
			return placeable.ConfirmEdit(new PropertyContainer("validityFlags", PlaceableValidityFlags.IgnoreRegion));
		}
		
		private void DestroyPlaceable(Placeable placeable)
		{
			PlaceableManager.RemovePlaceable(placeable.Id);
			if(placeable.ParentGrid != null)
			{
				placeable.ParentGrid.RemovePlaceable(placeable);
			}
			placeable.Dispose();
			Object.Destroy (placeable.gameObject);
		}
		
		#region Events
		/// <summary>
		/// Removes the expired placeable and clears the item's placeable and marker ids, so the
		/// item no longer counts as active or holds its marker, then waits for the respawn timer.
		/// </summary>
		private void OnSpawnItemTTLTimeUp(PlaceableSpawnerItem spawnerItem)
		{
			PlaceableManager.DestroyPlaceable(spawnerItem.SpawnerItemModel.PlaceableId);
			spawnerItem.SetPlaceableId(null);
			spawnerItem.SetMarkerId(null);
			spawnerItem.StartRespawnTimer();
		}
		
		private void OnSpawnItemSpawnTimeUp(PlaceableSpawnerItem spawnerItem)
		{
			// can't spawn items here (due to max active item count reached) or there's nothing to spawn
			if(!CanSpawnItems())
			{
				spawnerItem.StartRespawnTimer();
				return;
			}
			
			// try to spawn an item
			if(!ShouldSpawnItem(spawnerItem))
			{
				// A failed roll raises this item's chance for next time; with an increment of 10,
				// three misses add 30 points.
				spawnerItem.SpawnerItemModel.SpawnChanceDelta += spawnerModel.SpawnerDef.SpawnChanceIncrement;
				spawnerItem.StartRespawnTimer();
				return;
			}
			
			// finally try to spawn the placeable
			string placeableId, selectedMarkerId;
			if(SpawnPlaceable(this, out placeableId, out selectedMarkerId))
			{
				// A successful spawn resets the accumulated delta, so the next spawn starts from
				// the base percent.
				spawnerItem.SpawnerItemModel.SpawnChanceDelta = 0;
				spawnerItem.SetPlaceableId(placeableId);
				spawnerItem.SetMarkerId(selectedMarkerId);
				spawnerItem.StartTTLTimer();
			}
			else
			{
				spawnerItem.StartRespawnTimer();
			}
		}
		
		private void OnSpawnItemCollected(PlaceableSpawnerItem spawnerItem)
		{
			// The collected count lives in the model; reaching TotalCount makes the manager remove
			// this spawner, its placeables and its saved entry.
			spawnerModel.TotalSpawnItemsCollected ++;
			
			if(spawnerModel.TotalSpawnItemsCollected >= SpawnerDef.TotalCount)
			{
				PlaceableSpawnerManager.DestroySpawner(spawnerModel.Id);
			}
		}
		#endregion Events
		
		private int CurrentActiveItemsCount
		{
			get 
			{ 
				int numActiveItems = 0;
				
				foreach(var spawnerItem in spawnerItems)
				{
					if(!string.IsNullOrEmpty(spawnerItem.SpawnerItemModel.PlaceableId))
					{
						numActiveItems ++;
					}
				}
				
				return numActiveItems;
			}
		}
		
		private int MaxActiveItemsAllowed
		{
			// The cap shrinks as collections approach the total: with MaxActiveCount 3, TotalCount
			// 10 and 8 collected, at most 2 items may be active.
			get { return System.Math.Min(spawnerModel.SpawnerDef.MaxActiveCount, spawnerModel.SpawnerDef.TotalCount - spawnerModel.TotalSpawnItemsCollected); }
		}
		
		/// <summary>
		/// Markers held by this spawner's items; the manager joins these across all spawners when
		/// it chooses a marker.
		/// </summary>
		public List<string> TakenMarkerIds()
		{
			var ids = new List<string>();
			
			foreach(var spawnerItem in spawnerItems)
			{
				if(!string.IsNullOrEmpty(spawnerItem.SpawnerItemModel.MarkerId))
				{
					ids.Add(spawnerItem.SpawnerItemModel.MarkerId);
				}
			}
			
			return ids;
		}
		
		public PlaceableSpawnerModel SpawnerModel { get { return spawnerModel; } }
		public PlaceableSpawnerDef SpawnerDef { get { return spawnerModel.SpawnerDef; } }
		public List<PlaceableSpawnerItem> SpawnerItems { get { return spawnerItems; } }
	}
}
