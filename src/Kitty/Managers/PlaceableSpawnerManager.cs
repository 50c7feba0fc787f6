/*
 * Keeps static registries of spawner defs, saved spawner models and live spawners, all keyed by
 * string id. LoadDefs builds a def for every key under the config's spawner section. LoadView
 * rebuilds models from saved state and starts a spawner for each, while CreateSpawner adds a new
 * spawner and writes its entry into saved state. DestroySpawner removes a spawner from both
 * runtime maps, destroys its placeables and deletes its saved entry. Defs must be loaded before
 * views, because a model whose def is unknown gets no spawner.
 */
using UnityEngine;
using System.Collections.Generic;
using gs.log;
using gs;
using gs.data;
using Core;
using Kitty.DataModel;
using Kitty.Utils;
using Kitty.GameStates.World;

namespace Kitty.Managers 
{
	public class PlaceableSpawnerManager 
	{	
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>(); 
		private static Dictionary<string, PlaceableSpawnerDef> placeableSpawnerDefMap = new Dictionary<string, PlaceableSpawnerDef>();
		private static Dictionary<string, PlaceableSpawnerModel> placeableSpawnerModelMap = new Dictionary<string, PlaceableSpawnerModel>();
		private static Dictionary<string, PlaceableSpawner> placeableSpawnerMap = new Dictionary<string, PlaceableSpawner>();
		
		public PlaceableSpawnerManager() { }
		
		#region Def Managage
	    public static void LoadDefs()
	    {
			placeableSpawnerDefMap.Clear();
			// Each key under the config section is a spawner def id, and the def reads its own
			// values from that key's section.
			var spawnerDefData = Data.Get<Dictionary<string,object>>(KittyDataManager.Config, PlaceableSpawnerDef.CONFIG_PATH);
			foreach(string key in spawnerDefData.Keys)
			{
				var def = new PlaceableSpawnerDef(key);
				placeableSpawnerDefMap.Add(def.Id, def);
			}
	    }
		#endregion Def Managage
		
		#region Model Managage
		/// <summary>
		/// Unloads all spawners and drops the defs; LoadDefs must run again before new spawners can
		/// be created.
		/// </summary>
		public static void Dispose()
		{
			UnloadView(); // unload all spawners
			placeableSpawnerDefMap.Clear();
		}
		
		public static void LoadView()
		{
			// With no saved spawner data, the model map is left as it is and spawners are created
			// from whatever models it still holds.
			if(Data.Has(KittyDataManager.State, "placeablespawners"))
			{
				// Create models
				placeableSpawnerModelMap.Clear();
				var savedSpawnerData = Data.Get<Dictionary<string,object>>(KittyDataManager.State, "placeablespawners");
				foreach(var kvp in savedSpawnerData)
				{
					var savedSpawnerModel = new PlaceableSpawnerModel(kvp.Key, kvp.Value as Dictionary<string, object>);
					placeableSpawnerModelMap.Add(kvp.Key, savedSpawnerModel);
				}
			}
			
			// Create spawners
			foreach(var spawnerModel in placeableSpawnerModelMap.Values)
			{
				CreateSpawner(spawnerModel);
			}
		}
		
		/// <summary>
		/// Clears the models and disposes the spawners without calling DestroyActivePlaceables or
		/// touching saved state, so LoadView can rebuild them later.
		/// </summary>
		public static void UnloadView()
		{
			placeableSpawnerModelMap.Clear();
			
			foreach(var spawner in placeableSpawnerMap.Values)
			{
				spawner.Dispose();
			}
			placeableSpawnerMap.Clear();
		}
		
		private static PlaceableSpawner CreateSpawner(PlaceableSpawnerModel placeableSpawnerModel)
		{
			var spawnerDef = GetSpawnerDef(placeableSpawnerModel.SpawnerDefId);
			if(spawnerDef == null)
			{
				logger.Error("Invalid PlaceableSpawnerDef {0}", placeableSpawnerModel.SpawnerDefId);
				return null;
			}
			
			var placeableSpawner = new PlaceableSpawner();
			placeableSpawner.Init(placeableSpawnerModel);
			
			placeableSpawnerMap.Add(placeableSpawnerModel.Id, placeableSpawner);
			
			return placeableSpawner;
		}
		
		public static PlaceableSpawner CreateSpawner(string spawnerDefId, string spawnerId)
		{
			// don't create two spawners with the same id
			if(placeableSpawnerMap.ContainsKey(spawnerId))
			{
				// Asking again for an existing id returns the running spawner and ignores the def
				// id that was passed.
				return placeableSpawnerMap[spawnerId];
			}
			
			var spawnerDef = GetSpawnerDef(spawnerDefId);
			if(spawnerDef == null)
			{
				logger.Error("Invalid PlaceableSpawnerDef {0}", spawnerDefId);
				return null;
			}
			
			// set data for creation of new model
			var savedSpawnerData = new Dictionary<string, object>();
			savedSpawnerData.Add("spawnerDefId", spawnerDefId);
			
			// create/add new model
			var placeableSpawnerDataMap = Data.GetOSD<IDictionary<string, object>>(KittyDataManager.State, "placeablespawners", (Dictionary<string, object>)Data.Obj());
			var individualSpawnerDataMap = Data.GetOSD<IDictionary<string, object>>(placeableSpawnerDataMap, spawnerId, (Dictionary<string, object>)Data.Obj());
			
			// The model is built on this spawner id's saved-state entry, and CreateStateData
			// stores the def id in it.
			var placeableSpawnerModel = new PlaceableSpawnerModel(spawnerId, individualSpawnerDataMap);
			placeableSpawnerModel.CreateStateData(savedSpawnerData);
			
			placeableSpawnerModelMap.Add(spawnerId, placeableSpawnerModel);
			
			// finally, make a placeable spawner
			return CreateSpawner(placeableSpawnerModel);
		}
		
		public static void DestroySpawner(string spawnerId)
		{
			// if already dead, return
			if(!placeableSpawnerMap.ContainsKey(spawnerId))
				return;
			
			// kill
			var spawner = placeableSpawnerMap[spawnerId];
			
			// The spawner leaves both maps before its placeables are destroyed, so a repeated call
			// for the same id returns early at the check above.
			placeableSpawnerMap.Remove(spawnerId);
			placeableSpawnerModelMap.Remove(spawnerId);
			
			spawner.DestroyActivePlaceables();
			spawner.Dispose();
			spawner = null;
			
			// The saved entry is deleted last, so the spawner does not come back on the next
			// LoadView.
			var savedSpawnerData = Data.Get<Dictionary<string, object>>(KittyDataManager.State, "placeablespawners");
			Data.Del(savedSpawnerData, spawnerId);
		}
		
		/// <summary>
		/// Tries markers in random order, dropping each taken one, and returns the first free one;
		/// when all are taken, it returns a random marker anyway, so two items can share a marker.
		/// The def must list at least one marker.
		/// </summary>
		public static string GetSpawnMarkerId(PlaceableSpawner spawner)
		{
			var markers = Core.ObjectUtils.ToNewList<string>(spawner.SpawnerDef.MarkerIds);
			var takenMarkers = AllTakenMarkerIds();
			
			while(markers.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, markers.Count);
				string markerId = markers[index];
				if(!takenMarkers.Contains(markerId))
				{
					return markerId;
				}
				
				markers.RemoveAt(index);
			}
			
			// if we're here, there are no suitable marker ids left. pick a random taken one
			int bail_ind = UnityEngine.Random.Range(0, spawner.SpawnerDef.MarkerIds.Length);
			return spawner.SpawnerDef.MarkerIds[bail_ind];
		}
		
		/// <summary>
		/// Includes the markers of every live spawner, including the spawner that is asking.
		/// </summary>
		private static List<string> AllTakenMarkerIds()
		{
			var ids = new List<string>();
			
			foreach(var spawner in placeableSpawnerMap.Values)
			{
				ids.AddRange(spawner.TakenMarkerIds());
			}
			
			return ids;
		}
		#endregion Model Managage
		
		#region Getters
		public static PlaceableSpawnerDef GetSpawnerDef(string spawnerDefId)
		{
			if(!placeableSpawnerDefMap.ContainsKey(spawnerDefId))
				return null;
			
			return placeableSpawnerDefMap[spawnerDefId];
		}
		
		public static PlaceableSpawner GetSpawner(string spawnerId)
		{
			if(!placeableSpawnerMap.ContainsKey(spawnerId))
				return null;
				
			return placeableSpawnerMap[spawnerId];
		}
		#endregion Getters
	}
}
