/*
 * Reads one placeable spawner's settings from the config section "placeablespawners.<id>" once at
 * construction and serves them through read-only properties. Durations written as formatted time
 * strings are converted to whole seconds, marker ids arrive as one comma-separated string and are
 * split into an array, and TTL, SpawnDelay and RespawnDelay draw a fresh random value between
 * their cached bounds on each read. A missing required value is logged as an error and does not
 * stop construction.
 */
using UnityEngine;
using gs.log;
using gs;
using Core;

namespace Kitty.DataModel
{
	public class PlaceableSpawnerDef : BaseDefinition
	{
		public const string CONFIG_PATH = "placeablespawners";
		public const string BUILDING_ID_KEY = "buildingid";
		public const string LOOT_TABLE_ID_KEY = "loottableid";
		public const string LOCKBOX_ID_KEY = "lockboxid";
		public const string ITEM_TTL_MIN_KEY = "itemttlmin";
		public const string ITEM_TTL_MAX_KEY = "itemttlmax";
		public const string SPAWN_DELAY_MIN_KEY = "spawndelaymin";
		public const string SPAWN_DELAY_MAX_KEY = "spawndelaymax";
		public const string RESPAWN_DELAY_MIN_KEY = "respawndelaymin";
		public const string RESPAWN_DELAY_MAX_KEY = "respawndelaymax";
		public const string SPAWN_CHANCE_PERCENT_KEY = "spawnchancepercent";
		public const string SPAWN_CHANCE_INCREMENT_KEY = "spawnchanceincrement";
		public const string MAX_ACTIVE_COUNT_KEY = "maxactivecount";
		public const string TOTAL_COUNT_KEY = "totalcount";
		public const string MARKER_IDS_KEY = "markerids";
		
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<PlaceableSpawnerDef>();
		
		private string cachedBuildingId;
		private string cachedLootTableId;
		private string cachedLockboxId;
		private int cachedTTLMin;
		private int cachedTTLMax;
		private int cachedSpawnDelayMin;
		private int cachedSpawnDelayMax;
		private int cachedRespawnDelayMin;
		private int cachedRespawnDelayMax;
		private int cachedSpawnChancePercent;
		private int cachedSpawnChanceIncrement;
		private int cachedMaxActiveCount;
		private int cachedTotalCount;
		private string[] cachedMarkerIds;
		
		/// <summary>
		/// fullConfigPath is assigned first and then every value is cached, so a def is complete as
		/// soon as it is constructed.
		/// </summary>
		public PlaceableSpawnerDef(string id) : base(id) 
		{ 
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}
		
		/// <summary>
		/// Building id, the six durations, the chance values and the counts log an error when
		/// absent; loot table, lockbox and marker ids are read without logging. A duration that
		/// fails to read leaves its int field at 0.
		/// </summary>
		protected override void CacheGSData()
		{
			if(!TryGetConfigProperty<string>(BUILDING_ID_KEY, out cachedBuildingId, true))
			{
				logger.Error("Placeable Spawner {0} has invalid building id", id);
			}
			TryGetConfigProperty<string>(LOOT_TABLE_ID_KEY, out cachedLootTableId, true);
			TryGetConfigProperty<string>(LOCKBOX_ID_KEY, out cachedLockboxId, true);
			
			string ttlMin;
			if(TryGetConfigProperty<string>(ITEM_TTL_MIN_KEY, out ttlMin, true))
			{
				// The same formatted-time-to-seconds conversion is applied to all six duration
				// keys.
				cachedTTLMin = TimeUtils.FormattedTimeToSeconds(ttlMin, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min time-to-live.", id);
			}
			
			string ttlMax;
			if(TryGetConfigProperty<string>(ITEM_TTL_MAX_KEY, out ttlMax, true))
			{
				cachedTTLMax = TimeUtils.FormattedTimeToSeconds(ttlMax, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max time-to-live.", id);
			}
			
			string spawnDelayMin;
			if(TryGetConfigProperty<string>(SPAWN_DELAY_MIN_KEY, out spawnDelayMin, true))
			{
				cachedSpawnDelayMin = TimeUtils.FormattedTimeToSeconds(spawnDelayMin, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min spawn delay", id);
			}
			
			string spawnDelayMax;
			if(TryGetConfigProperty<string>(SPAWN_DELAY_MAX_KEY, out spawnDelayMax, true))
			{
				cachedSpawnDelayMax = TimeUtils.FormattedTimeToSeconds(spawnDelayMax, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max rspawn delay", id);
			}
			
			string respawnDelayMin;
			if(TryGetConfigProperty<string>(RESPAWN_DELAY_MIN_KEY, out respawnDelayMin, true))
			{
				cachedRespawnDelayMin = TimeUtils.FormattedTimeToSeconds(respawnDelayMin, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min respawn delay", id);
			}
			
			string respawnDelayMax;
			if(TryGetConfigProperty<string>(RESPAWN_DELAY_MAX_KEY, out respawnDelayMax, true))
			{
				cachedRespawnDelayMax = TimeUtils.FormattedTimeToSeconds(respawnDelayMax, true);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max respawn delay", id);
			}
			
			if(!TryGetConfigProperty<int>(SPAWN_CHANCE_PERCENT_KEY, out cachedSpawnChancePercent, true))
			{
				logger.Error("Placeable Spawner {0} has invalid spawn chance percent", id);
			}
			
			if(!TryGetConfigProperty<int>(SPAWN_CHANCE_INCREMENT_KEY, out cachedSpawnChanceIncrement, true))
			{
				logger.Error("Placeable Spawner {0} has invalid spawn chance increment", id);
			}
			
			if(!TryGetConfigProperty<int>(MAX_ACTIVE_COUNT_KEY, out cachedMaxActiveCount, true))
			{
				logger.Error("Placeable Spawner {0} has invalid max active count", id);
			}
			
			if(!TryGetConfigProperty<int>(TOTAL_COUNT_KEY, out cachedTotalCount, true))
			{
				logger.Error("Placeable Spawner {0} has invalid total count", id);
			}
			
			string markerIds;
			TryGetConfigProperty<string>(MARKER_IDS_KEY, out markerIds, true);
			if(!string.IsNullOrEmpty(markerIds))
			{
				// Spaces are stripped before splitting, so "m1, m2" yields ["m1", "m2"]; an absent
				// or empty value yields an empty array rather than null, which callers test by
				// Length.
				markerIds = StringUtils.RemoveSpacesFromString(markerIds);
				cachedMarkerIds = markerIds.Split(new char[]{','});
			}
			else
			{
				cachedMarkerIds = new string[0];
			}
		}
		
		public string BuildingId
		{
			get { return cachedBuildingId; }
		}
		
		public string LootTableId
		{
			get { return cachedLootTableId; }
		}
		
		public string LockboxId
		{
			get { return cachedLockboxId; }
		}
		
		public int TTLMin
		{
			get { return cachedTTLMin; }
		}
		
		public int TTLMax
		{
			get { return cachedTTLMax; }
		}
		
		public int TTL
		{
			// Random.Range with int arguments excludes the upper bound, so the +1 makes the max
			// reachable: min 30 and max 60 give any whole second from 30 to 60 inclusive, and each
			// read draws again.
			get { return UnityEngine.Random.Range(cachedTTLMin, cachedTTLMax+1); }
		}
		
		public int SpawnDelayMin
		{
			get { return cachedSpawnDelayMin; }
		}
		
		public int SpawnDelayMax
		{
			get { return cachedSpawnDelayMax; }
		}
		
		public int SpawnDelay
		{
			// Same inclusive draw as TTL, between the spawn delay bounds.
			get{ return UnityEngine.Random.Range(cachedSpawnDelayMin, cachedSpawnDelayMax+1); }
		}
		
		public int RespawnDelayMin
		{
			get { return cachedRespawnDelayMin; }
		}
		
		public int RespawnDelayMax
		{
			get { return cachedRespawnDelayMax; }
		}
		
		public int RespawnDelay
		{
			// Same inclusive draw as TTL, between the respawn delay bounds.
			get { return UnityEngine.Random.Range(cachedRespawnDelayMin, cachedRespawnDelayMax+1); }
		}
		
		/// <summary>
		/// Base percent; PlaceableSpawner adds each item's accumulated delta to it before comparing
		/// with a roll from 0 to 99.
		/// </summary>
		public int SpawnChancePercent
		{
			get { return cachedSpawnChancePercent; }
		}
		
		/// <summary>
		/// Added to an item's delta after each failed roll, raising that item's next chance.
		/// </summary>
		public int SpawnChanceIncrement
		{
			get { return cachedSpawnChanceIncrement; }
		}
		
		public int MaxActiveCount
		{
			get { return cachedMaxActiveCount; }
		}
		
		/// <summary>
		/// The number of collections after which the spawner is destroyed; it also lowers the
		/// active-item cap as collections approach it.
		/// </summary>
		public int TotalCount
		{
			get { return cachedTotalCount; }
		}
		
		public string[] MarkerIds
		{
			get { return cachedMarkerIds; }
		}
	}
}
