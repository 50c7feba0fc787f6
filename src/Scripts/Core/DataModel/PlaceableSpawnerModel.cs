/*
 * Keeps a placeable spawner's saved state in step with typed cached fields. The spawner and its
 * nested spawn items read their values from a state dictionary once, through CacheGSData, and only
 * when built with non-null state. Each property setter then updates its cached field and writes
 * the value back to the state. CreateStateData sets up a new spawner: it stores the def id, sets
 * the collected count to zero, and builds one spawn item per TotalCount of the def, each with a
 * fresh GUID id.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.DataModel
{
	/// <summary>
	/// Model for any item (we may want to abstract this out if we have something that needs both site + var spawns).
	/// </summary>
	public class PlaceableSpawnerModel : BaseModel
	{
		public const string STATE_PATH = "placeablespawners";
		
		public const string PLACEABLE_SPAWNER_DEF_ID_KEY = "spawndefid";
		public const string SPAWN_ITEMS_KEY = "spawnitems";
		public const string TOTAL_ITEMS_COLLECTED_KEY = "totalitemscollected";

		/// <summary>The model Id.</summary>
		private string id;
		
		private string cachedSpawnerDefId;
		private int cachedTotalSpawnItemsCollected;
		private List<SpawnItemModel> cachedSpawnItemModels = new List<SpawnItemModel>();

		public PlaceableSpawnerModel( string id, IDictionary<string, object> state )
		{
			this.id = id;
			// stateData is the base class field; with null state nothing is cached, so the id
			// fields stay null, the count stays 0 and the item list stays empty.
			this.stateData = state;

			if ( stateData != null )
			{
				CacheGSData();
			}
		}
		
		protected override void CacheGSData()
		{
			base.CacheGSData();
			
			TryGetStateProperty(PLACEABLE_SPAWNER_DEF_ID_KEY, out cachedSpawnerDefId);
			TryGetStateProperty(TOTAL_ITEMS_COLLECTED_KEY, out cachedTotalSpawnItemsCollected);

			// Grab spawn items and update.
			Dictionary<string, object> spawnItemDict;
			// Each entry value is cast with as, so an entry that is not a Dictionary<string,
			// object> gives the spawn item null state, and that item then skips its own caching.
			if( TryGetStateProperty( SPAWN_ITEMS_KEY, out spawnItemDict ))
			{
				foreach ( KeyValuePair<string, object> entry in spawnItemDict )
				{
					CreateSpawnItemModel( entry.Key, entry.Value as Dictionary<string, object>);
				}
			}
		}

		public void CreateStateData( Dictionary<string, object> spawnerData )
		{
			// The def id is read from the caller's data under "spawnerDefId" but saved under
			// PLACEABLE_SPAWNER_DEF_ID_KEY. It must be set before the loop below, because
			// SpawnerDef looks up the def by cachedSpawnerDefId.
			SpawnerDefId = Data.Get<string>( spawnerData, "spawnerDefId" );
			TotalSpawnItemsCollected = 0;

			// Create initial spawn items.
			Dictionary<string, object> spawnItemData = Data.GetOSD( State, SPAWN_ITEMS_KEY, Data.Obj() );
			List<SpawnItemModel> spawnItemList = new List<SpawnItemModel>();
			// With TotalCount 3, this makes three GUID ids and three items, each with its own
			// sub-dictionary taken from spawnItemData.
			for ( int i = 0; i < SpawnerDef.TotalCount; i++ )
			{
				string spawnItemModelId = Guid.NewGuid().ToString();

				Dictionary<string, object> spawnItemModelData = Data.GetOSD( spawnItemData, spawnItemModelId, Data.Obj() );
				SpawnItemModel spawnItemModel = CreateSpawnItemModel( spawnItemModelId, spawnItemModelData );
				spawnItemList.Add(spawnItemModel);
			}
			// The setter replaces cachedSpawnItemModels with this list, so only the items made
			// here stay cached, even though CreateSpawnItemModel has already added each of them
			// too.
			SpawnItemModels = spawnItemList;
		}

		/// <summary>
		/// Every item built here, whether from saved state or new, is appended to
		/// cachedSpawnItemModels.
		/// </summary>
		private SpawnItemModel CreateSpawnItemModel( string id, Dictionary<string, object> data )
		{
			SpawnItemModel spawnItemModel = new SpawnItemModel( this, id, data );
			cachedSpawnItemModels.Add( spawnItemModel );
			return spawnItemModel;
		}

		/// <summary>The model Id.</summary>
		public string Id
		{
			get { return id; }
		}

		public string SpawnerDefId
		{
			get { return cachedSpawnerDefId; }
			set
			{
				cachedSpawnerDefId = value;
				SetStateProperty( PLACEABLE_SPAWNER_DEF_ID_KEY, cachedSpawnerDefId );
			}
		}

		public int TotalSpawnItemsCollected
		{
			get { return cachedTotalSpawnItemsCollected; }
			set
			{
				cachedTotalSpawnItemsCollected = value;
				SetStateProperty( TOTAL_ITEMS_COLLECTED_KEY, cachedTotalSpawnItemsCollected );
			}
		}

		public List<SpawnItemModel> SpawnItemModels
		{
			get { return cachedSpawnItemModels; }
			set
			{
				cachedSpawnItemModels = value;

				// The whole spawn item map is rebuilt from each item's Id and State and written in
				// one call, so items missing from the new list are no longer stored.
				var outputList = new Dictionary<string, object>();
				foreach ( var spawnItemModel in cachedSpawnItemModels )
				{
					outputList[spawnItemModel.Id] = spawnItemModel.State;
				}
				SetStateProperty( SPAWN_ITEMS_KEY, outputList );
			}
		}

		/// <summary>
		/// Helper get for spawn def.
		/// </summary>
		public PlaceableSpawnerDef SpawnerDef
		{
			// The def is looked up again through the manager on every access instead of being
			// cached.
			get { return PlaceableSpawnerManager.GetSpawnerDef( cachedSpawnerDefId ); }
		}

		/// <summary>
		/// Inner class for spawned items.
		/// </summary>
		public class SpawnItemModel : BaseModel
		{
			public const string PLACEABLE_ID_KEY = "placeableid";
			public const string TIMER_ID_KEY = "timerid";
			public const string MARKER_ID_KEY = "markerid";
			public const string SPAWN_CHANCE_DELTA_KEY = "spawnchancedelta";

			/// <summary>
			/// The item keeps a reference to the spawner that owns it, exposed through
			/// SpawnerModel.
			/// </summary>
			private PlaceableSpawnerModel spawnerModel;
			private string id;
			
			private string cachedPlaceableId;
			private string cachedTimerId;
			private string cachedMarkerId;
			private int cachedSpawnChanceDelta;

			public SpawnItemModel( PlaceableSpawnerModel spawnerModel, string id, IDictionary<string, object> state)
			{
				this.spawnerModel = spawnerModel;
				this.id = id;
				this.stateData = state;

				if ( stateData != null )
				{
					CacheGSData();
				}
			}
			
			protected override void CacheGSData()
			{
				base.CacheGSData();
				
				TryGetStateProperty(PLACEABLE_ID_KEY, out cachedPlaceableId);
				TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId);
				TryGetStateProperty(MARKER_ID_KEY, out cachedMarkerId);
				TryGetStateProperty(SPAWN_CHANCE_DELTA_KEY, out cachedSpawnChanceDelta);
			}

			public PlaceableSpawnerModel SpawnerModel
			{
				get { return spawnerModel; }
			}
			
			/// <summary>The model Id.</summary>
			public string Id
			{
				get { return id; }
			}

			public string PlaceableId
			{
				get { return cachedPlaceableId; }
				set
				{
					cachedPlaceableId = value;
					// A null or empty id is not stored; the key is passed to Data.Del instead,
					// while the cached field still keeps the value it was given.
					if ( string.IsNullOrEmpty( cachedPlaceableId ) )
					{
						Data.Del( State, PLACEABLE_ID_KEY );
					}
					else
					{
						SetStateProperty( PLACEABLE_ID_KEY, cachedPlaceableId );
					}
				}
			}

			public string TimerId
			{
				get { return cachedTimerId; }
				set
				{
					cachedTimerId = value;
					if ( string.IsNullOrEmpty( cachedTimerId ) )
					{
						Data.Del( State, TIMER_ID_KEY );
					}
					else
					{
						SetStateProperty( TIMER_ID_KEY, cachedTimerId );
					}
				}
			}

			public string MarkerId
			{
				get { return cachedMarkerId; }
				set
				{
					cachedMarkerId = value;
					if ( string.IsNullOrEmpty( cachedMarkerId ) )
					{
						Data.Del( State, MARKER_ID_KEY );
					}
					else
					{
						SetStateProperty( MARKER_ID_KEY, cachedMarkerId );
					}
				}
			}

			public int SpawnChanceDelta
			{
				get { return cachedSpawnChanceDelta; }
				set
				{
					cachedSpawnChanceDelta = value;
					// A delta of 0 or below is not stored; with -5, for example, the key goes to
					// Data.Del, yet the getter still returns -5 until the state is cached again.
					if ( cachedSpawnChanceDelta <= 0 )
					{
						Data.Del( State, SPAWN_CHANCE_DELTA_KEY );
					}
					else
					{
						SetStateProperty( SPAWN_CHANCE_DELTA_KEY, cachedSpawnChanceDelta );
					}
				}
			}
		}
	}
}
