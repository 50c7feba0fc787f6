/*
 * Builds the in-memory world from config and saved state. Sector ids and an asset id are read from
 * config, and an order store is built from the state's orders entry. One sector model is made per
 * sector id, and every placeable found in any sector's grids is indexed by id for direct lookup.
 * Lookups by sector or placeable id return null when the id is absent.
 */
using gs.data;
using gs;
using System;
using System.Collections;
using System.Collections.Generic;
using Kitty.Social;
using System.Linq;
using Kitty.Orders;
using Core.Profiling;

namespace Kitty.DataModel
{
	public class WorldModel : BaseModel, IDisposable 
	{
		public const string SECTORS_STATE_KEY		= "sectors";
		public const string PLACEABLES_STATE_KEY 	= "placeables";
		public const string SECTOR_IDS_KEY			= "sectorids";
		public const string ASSET_ID_KEY			= "assetid";
		public const string ORDERS_STATE_KEY		= "orders";
		
		private Dictionary<string, SectorModel> sectorModelMap = new Dictionary<string, SectorModel>();
		private Dictionary<string, PlaceableModel> placeableModelMap = new Dictionary<string, PlaceableModel>();
		
		/// <summary>
		/// Raw config list; the constructor's loop casts each entry to string.
		/// </summary>
		private List<object> cachedSectorIds;

		private string cachedAssetId;
		
		private StateOrderStore orders;
		
		public WorldModel(IDictionary<string, object> config,
		                  IDictionary<string, object> state,
		                  IDictionary<string, object> sectorConfigs,
		                  IDictionary<string, object> placeablesConfig)
		{
			this.configData 	= config;
			this.stateData 		= state;
			
			// Must run before the sector loop, which reads SectorIds from this cache.
			CacheGSData();
			
			
			// Data.Obj() is passed as the fallback for a state that has no orders entry.
			this.orders			= new StateOrderStore(Data.GetOSD(state, ORDERS_STATE_KEY, Data.Obj()), new OrderFactory());
			
			SessionProfiler.RecordSample("Orders set up");
			
			IDictionary<string, object> sectorState = Data.Get<IDictionary<string, object>>(state, SECTORS_STATE_KEY);

			foreach(string sectorId in this.SectorIds)
			{
				IDictionary<string, object> sectorConfig = Data.Get<IDictionary<string, object>>(sectorConfigs, sectorId);
				IDictionary<string, object> singleSectorState = Data.Get<IDictionary<string, object>>(sectorState, sectorId);
				
				// Add throws if SectorIds lists the same id twice.
				sectorModelMap.Add(sectorId, new SectorModel(sectorConfig, singleSectorState, placeablesConfig));
			}
			
			SessionProfiler.RecordSample("Sectors set up");
			
			// ToDictionary throws if two placeables in any grids share an Id, so ids must be
			// unique across the whole world. The map built here replaces the empty one from the
			// field initializer.
			placeableModelMap = sectorModelMap.Values.
				SelectMany(sector => sector.GetGridModels().				//Gets all Placeables from all Grids in all Sectors.
					SelectMany(grid => grid.GetPlaceableModels(true)))
					.ToDictionary(
					placeable => placeable.Id, 							//Key is Id.
					placeable => placeable);							//Value is Placeable object.
			
					
			
			SessionProfiler.RecordSample("Plackebales set up");
		}

		public void Dispose()
		{
			// The maps are null once this has run, so no other member may be called afterward.
			cachedSectorIds = null;
			cachedAssetId = null;
			
			if(sectorModelMap != null)
			{
				foreach(SectorModel sectorModel in sectorModelMap.Values)
				{
					sectorModel.Dispose();
				}
				
				sectorModelMap = null;
			}
			
			if(placeableModelMap != null)
			{
				foreach(PlaceableModel placeableModel in placeableModelMap.Values)
				{
					placeableModel.Dispose();
				}
				
				placeableModelMap = null;
			}
			
			orders = null;
		}

		public IDictionary<string, SectorModel> SectorModels
		{
			get
			{
				return sectorModelMap;
			}
		}

		protected override void CacheGSData ()
		{
			cachedSectorIds = Data.Get<List<object>>(this.Config, SECTOR_IDS_KEY);
			
			cachedAssetId = Data.Get<string>(this.Config, ASSET_ID_KEY);
		}
		
		public SectorModel GetSectorModel(string sectorId)
		{
			SectorModel model;
			
			if(sectorModelMap.TryGetValue(sectorId, out model)) 
			{
				return model;					
			}
			return null;
		}
		
		public List<SectorModel> GetSectorModels()
		{
			// Returns a new list, so callers can change it without touching the map.
			List<SectorModel> sectorModels = new List<SectorModel>();
			foreach(SectorModel model in sectorModelMap.Values)
			{
				sectorModels.Add(model);
			}
			
			return sectorModels;
		}
		
		public bool TryAddPlaceableModel(PlaceableModel placeableModel)
		{
			// A duplicate id keeps the existing model and returns false. The model is only indexed
			// here, not placed in any sector or grid.
			if(!placeableModelMap.ContainsKey(placeableModel.Id))
			{
				placeableModelMap.Add(placeableModel.Id, placeableModel);
				
				return true;
			}
			return false;
		}
		
		public PlaceableModel GetPlaceableModel(string placeableId)
		{
			PlaceableModel model;
			
			if(placeableModelMap.TryGetValue(placeableId, out model)) 
			{
				return model;					
			}
			
			return null;
		}
		
		public List<object> SectorIds
		{
			get {
				return cachedSectorIds;
			}
		}
		
		public string AssetId
		{
			get 
			{
				return cachedAssetId;
			}
		}
		
		public override void GetAssetIds (Action<string> addAsset)
		{
			// The world's own asset is reported first, then each sector adds its own.
			if(AssetId != null)
			{
				addAsset(AssetId);
			}
			
			foreach(SectorModel sectorModel in sectorModelMap.Values)
			{
				sectorModel.GetAssetIds(addAsset);
			}
		}

		public IOrderStore Orders
		{
			get {
				return orders;
			}
		}
	}
}
