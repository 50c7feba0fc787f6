/*
 * Holds clan configuration and the client's clan state in static fields. LoadDefs reads roles,
 * permissions, leagues, task-point ranges and task-type info from config. LoadModels then reads
 * the clan model from saved state, and it depends on LoadDefs having run first because pruning
 * reads clanSettings.RequestAgainDelay. Questions about the client's own clan go through
 * ClientClanProxy, which is fetched fresh from ClientClanManager on each access. Task definitions
 * are built lazily into the taskDefs cache by GetTaskDef and GetTaskChoices, and Dispose empties
 * that cache and the def lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core;
using Core.Profiling;
using Core.Types;
using gs;
using gs.clan;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Clans;
using Kitty.GameStates.World;
using Kitty.Social.Clans;
using Kitty.Social.Clans.Ops;
using Kitty.Social.Competitions;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Managers
{
	public static class ClanDataManager
	{
		public const string CLUB_FULL_LOC = "JoinClub_Error_ClubIsFull";
		public const string ALREADY_IN_CLUB_LOC = "JoinClub_Error_AlreadyInClub";
		public const string LOW_LEVEL_LOC = "JoinClub_Error_LevelTooLow";
		public const string TASK_POINTS_PATH = "taskpoints";

		private static ClanDefaultsDef clanDefaults;
		private static ClanSettingsDef clanSettings;
		private static List<ClanRoleDef> clanRoles = new List<ClanRoleDef>();
		private static List<ClanPermissionDef> clanPermissions = new List<ClanPermissionDef>();
		private static Dictionary<string, LeagueDef> leagueDefs = new Dictionary<string, LeagueDef>();
		private static Dictionary<string, TaskDef> taskDefs = new Dictionary<string, TaskDef>();

		/// <summary>
		/// Inclusive min..max points for each difficulty, parsed from the "taskpoints" config
		/// entry; RollPointsForTask draws from these ranges.
		/// </summary>
		private static Dictionary<TaskDifficulty, Range<int>> difficultyToPoints = new Dictionary<TaskDifficulty, Range<int>>();
		private static Dictionary<TaskType, TaskTypeInfoDef> taskTypeInfo = new Dictionary<TaskType, TaskTypeInfoDef>();

		private static ClanModel clanModel;

		/// <summary>
		/// The defaults def picks the settings def through its "settingid" entry, and the settings'
		/// id lists then decide which roles and permissions are built. Roles and permissions are
		/// appended to the existing lists, so Dispose is what empties them between loads.
		/// </summary>
		public static void LoadDefs()
		{
			clanDefaults = new ClanDefaultsDef(null);
			clanSettings = new ClanSettingsDef((string)clanDefaults.DefaultItems["settingid"]);
			foreach (string roleId in clanSettings.RoleIds)
			{
				clanRoles.Add(new ClanRoleDef(roleId));
			}
			foreach (string permId in clanSettings.PermissionIds)
			{
				clanPermissions.Add(new ClanPermissionDef(permId));
			}

			leagueDefs = KittyDataManager.Config.OptDictionary("leagues", x => new LeagueDef(x), null);

			var difficultyData = Data.Opt((object)KittyDataManager.Config, TASK_POINTS_PATH, new Dictionary<string, object>());
			// Keys are parsed into TaskDifficulty case-insensitively, so two keys differing only
			// in case make ToDictionary throw on the duplicate key.
			difficultyToPoints = difficultyData.ToDictionary(x => EnumUtils.Parse<TaskDifficulty>(x.Key, true), x => x.Value.Deserialize(default(Range<int>)));

			var taskTypeData = KittyDataManager.Config.OptDictionary("tasktypeinfo", x => new TaskTypeInfoDef(x), new Dictionary<string, TaskTypeInfoDef>());
			taskTypeInfo = taskTypeData.ToDictionary(x => EnumUtils.Parse<TaskType>(x.Key, true), x => x.Value);
		}

		public static void LoadModels()
		{
			SessionProfiler.RecordSample(string.Empty);
			// The "clan" entry of saved state feeds the model, with an empty object used when that
			// entry is absent.
			clanModel = new ClanModel(Data.GetOSD<object>((object)KittyDataManager.State, "clan", (object)(Dictionary<string, object>)Data.Obj()));
			ValidateModels();
			SessionProfiler.RecordSample(string.Empty);
		}

		/// <summary>
		/// Keeps only join-request entries younger than RequestAgainDelay and drops any entry for
		/// the clan the client now belongs to. For example, with a 3600 s delay and a request
		/// logged at 1000, the entry survives at 4000 (3000 elapsed) and is dropped at 4600. The
		/// filtered copy is assigned back to the model.
		/// </summary>
		static void ValidateModels()
		{
			string clientClanId = ClientClanProxy == null ? string.Empty : ClientClanProxy.ClanId;
			clanModel.JoinRequestTimestamps = clanModel.JoinRequestTimestamps
				.Where(kvp => {
					if (kvp.Key == clientClanId)
					{
						return false;
					}
					var timeElapsed = ServerTimestampManager.NowTimestamp - kvp.Value;
					return timeElapsed < clanSettings.RequestAgainDelay.TotalSeconds;
				})
				.ToDictionary(x => x.Key, x => x.Value);
		}

		/// <summary>
		/// Only the lists, league defs and task cache are emptied and the model is dropped;
		/// clanDefaults, clanSettings, difficultyToPoints and taskTypeInfo are left as they are
		/// until LoadDefs reassigns them.
		/// </summary>
		public static void Dispose()
		{
			if (clanRoles != null)
			{
				clanRoles.Clear();
			}
			if (clanPermissions != null)
			{
				clanPermissions.Clear();
			}
			if (leagueDefs != null)
			{
				leagueDefs.Clear();
			}
			if (taskDefs != null)
			{
				taskDefs.Clear();
			}

			clanModel = null;
		}

		public static ClanDefaultsDef ClanDefaults
		{
			get { return clanDefaults; }
		}

		public static ClanSettingsDef ClanSettings
		{
			get { return clanSettings; }
		}

		public static List<ClanPermissionDef> ClanPermissions
		{
			get { return clanPermissions; }
		}

		public static List<ClanRoleDef> ClanRoles
		{
			get { return clanRoles; }
		}

		public static ClanPermissionDef GetClanPermissionDef(JoinPermission gsPermission)
		{
			return clanPermissions.FirstOrDefault(x => x.GSPermission == gsPermission);
		}

		/// <summary>
		/// Falls back to the Member role when no role matches the rank, and returns null only if no
		/// Member role is loaded either.
		/// </summary>
		public static ClanRoleDef GetClanRoleDef(Rank gsRank)
		{
			var roleDef = clanRoles.FirstOrDefault(x => x.GSRank == gsRank);
			return roleDef ?? clanRoles.FirstOrDefault(x => x.GSRank == Rank.Member);
		}

		/// <summary>
		/// Returns null when the player is not in the clan or has no integer "rank" entry.
		/// </summary>
		public static ClanRoleDef GetClanRoleDef(Clan clan, string playerId)
		{
			if (Data.Has((object)(IDictionary<string, object>)clan.players, playerId) && Data.Has<int>(((IDictionary<string, object>)clan.players)[playerId], "rank"))
			{
				var gsRank = (Rank)Data.Get<int>(((IDictionary<string, object>)clan.players)[playerId], "rank");
				return GetClanRoleDef(gsRank);
			}
			return null;
		}

		public static ClanRoleDef GetSelfRoleDef()
		{
			if (ClientClanProxy != null && ClientClanProxy.Clan != null)
			{
				return GetClanRoleDef(ClientClanProxy.Clan, ServerIdentityManager.ClientIdentity);
			}
			return null;
		}

		/// <summary>
		/// Compares raw integer ranks, so the client can manage only members strictly junior to
		/// itself: self rank 1 against player rank 2 gives true, while equal ranks give false.
		/// </summary>
		public static bool CanManagePlayer(string playerId)
		{
			if (ClientClanProxy != null && ClientClanProxy.Clan != null)
			{
				if (ClientClanProxy.Clan.players.ContainsKey(playerId))
				{
					int playerRank = Data.Get<int>(ClientClanProxy.Clan.players[playerId], "rank");
					int selfRank = Data.Get<int>(ClientClanProxy.Clan.players[ServerIdentityManager.ClientIdentity], "rank");
					return selfRank < playerRank; // lower rank is more powerful
				}

				return false;
			}

			return false;
		}

		public static bool CanManageRequests()
		{
			var selfRole = GetSelfRoleDef();
			// Relies on Rank ordering: Elder and every rank numerically below it (more senior) may
			// manage requests.
			return selfRole != null && selfRole.GSRank <= Rank.Elder;
		}

		public static bool CanManageDetails()
		{
			var selfRole = GetSelfRoleDef();
			return selfRole != null && selfRole.GSRank <= Rank.Leader;
		}

		public static string GetRequestToJoinMessage(string playerId)
		{
			if (ClientClanProxy == null || ClientClanProxy.Clan == null)
			{
				return string.Empty;
			}

			object pendingPlayerData;
			if (ClientClanProxy.Clan.pending.TryGetValue(playerId, out pendingPlayerData))
			{
				return Data.Opt(pendingPlayerData, "joinMessage", string.Empty);
			}
			return string.Empty;
		}

		/// <summary>
		/// Checks run in a fixed order (already in a clan, clan full, level too low), and the first
		/// failure sets the localized floating text. With MaxMemberCount 30 and 30 players listed,
		/// the clan counts as full.
		/// </summary>
		public static bool CanJoinClan(Clan clan, out InvalidActionParams invalidActionParams)
		{
			invalidActionParams = new InvalidActionParams();
			invalidActionParams.Type = InvalidActionType.JoinClan;

			if (ClientClanProxy != null && ClientClanProxy.Clan != null)
			{
				invalidActionParams.FloatingText = LocalizationUtils.Get(ALREADY_IN_CLUB_LOC, null);
				return false;
			}

			if (clan.players.Keys.Count >= clanSettings.MaxMemberCount)
			{
				invalidActionParams.FloatingText = LocalizationUtils.Get(CLUB_FULL_LOC, null);
				return false;
			}

			// A clan with no integer "minLevel" entry has no level requirement.
			if (Data.Has<int>((object)(IDictionary<string, object>)clan.data, "minLevel"))
			{
				int minLevel = Data.Get<int>((object)(IDictionary<string, object>)clan.data, "minLevel");
				if (PlayerModel.Instance.Level < minLevel)
				{
					invalidActionParams.FloatingText = LocalizationUtils.Get(LOW_LEVEL_LOC, null);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// value stays default(T) whenever false is returned, including when the key exists but
		/// does not hold a T.
		/// </summary>
		public static bool TryGetClanProperty<T>(Clan clan, string key, out T value)
		{
			value = default(T);
			
			if (Data.Has<T>((object)(IDictionary<string, object>)clan.data, key))
			{
				value = Data.Get<T>((object)(IDictionary<string, object>)clan.data, key);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Prunes expired entries first, so a stale entry for this clan is gone before Add runs.
		/// Dictionary.Add still throws if an unexpired entry for the clan remains. The dictionary
		/// is assigned back so the model's setter receives it.
		/// </summary>
		public static void LogJoinRequest(string clanId)
		{
			ValidateModels();
			var clanJoinTimestamps = clanModel.JoinRequestTimestamps;
			clanJoinTimestamps.Add(clanId, ServerTimestampManager.NowTimestamp);
			clanModel.JoinRequestTimestamps = clanJoinTimestamps;
		}

		/// <summary>
		/// True means a request to this clan was logged within RequestAgainDelay, because expired
		/// entries are pruned before the lookup.
		/// </summary>
		public static bool HasCooldownToJoin(string clanId)
		{
			ValidateModels();
			return clanModel.JoinRequestTimestamps.ContainsKey(clanId);		
		}

		public static PropertyContainer GetTooltipDataForClan(string clanId)
		{
			ClanProxy clanProxy = ClientClanManager.GetClanProxy(clanId);
			if (clanProxy == null || clanProxy.Clan == null)
			{
				return null;
			}
			
			var tooltipData = new PropertyContainer();
			tooltipData.Add(new PropertyContainer.Property("header_loc_id", clanProxy.Clan.displayName));

			return tooltipData;
		} 

		public static Dictionary<string, LeagueDef> LeagueDefs
		{
			get { return leagueDefs; }
		}

		/// <summary>
		/// A new array sorted by ascending Tier is built on every access.
		/// </summary>
		public static LeagueDef[] OrderedLeagueDefs
		{
			get { return leagueDefs.Values.OrderBy(x => x.Tier).ToArray(); }
		}

		public static string TopLeagueDefId
		{
			// Takes the highest-tier league; Last() throws when no leagues are loaded.
			get { return OrderedLeagueDefs.Last().LeagueId; }
		}

		/// <summary>
		/// Maps each checkpoint index to the lowest-tier league whose first threshold row reaches
		/// that index. For example, league A (tier 1) with 3 thresholds and league B (tier 2) with
		/// 5 give [A, A, A, B, B]. Leagues with no threshold rows are skipped.
		/// </summary>
		public static List<string> CheckpointsByUnlockLeague
		{
			get
			{
				List<string> checkpointsByLeague = new List<string>();
				foreach(var league in OrderedLeagueDefs)
				{
					if (league.CheckpointThresholds.Length == 0)
						continue;
					for(int i = 0; i < league.CheckpointThresholds[0].Length; i++)
					{
						if (i >= checkpointsByLeague.Count)
							checkpointsByLeague.Add(league.LeagueId);
					}
				}
				return checkpointsByLeague;
			}
		}

		/// <summary>
		/// Ids missing from config return null and are not cached, so every such lookup reads the
		/// config again.
		/// </summary>
		public static TaskDef GetTaskDef(string taskDefId)
		{
			if (taskDefs.ContainsKey(taskDefId))
			{
				return taskDefs[taskDefId];
			}

			var taskObj = GetTaskObj(taskDefId);
			if (taskObj != null)
			{
				var def = new TaskDef(taskObj);
				taskDefs.Add(taskDefId, def);
				return def;
			}

			return null;
		}

		public static int RollPointsForTask(string taskDefId)
		{
			var taskDef = GetTaskDef(taskDefId);
			if (taskDef != null)
			{
				// The indexer throws KeyNotFoundException if the task's difficulty has no
				// "taskpoints" entry.
				var data = difficultyToPoints[taskDef.Difficulty];
				// Unity's integer Random.Range excludes its max, so +1 makes the range inclusive:
				// a 5..10 entry yields 5 to 10.
				return UnityEngine.Random.Range(data.Min, data.Max + 1);
			}
			return 0;
		}

		public static string GetTaskTypeName(string taskDefId)
		{
			var taskDef = GetTaskDef(taskDefId);
			if (taskDef != null && taskTypeInfo.ContainsKey(taskDef.Type))
			{
				return LocalizationUtils.Get(taskTypeInfo[taskDef.Type].TaskTypeNameId, null);
			}

			return null;
		}

		/// <summary>
		/// {QUANTITY} takes the task's TotalSize, and {ARG} takes the display name of the bucket
		/// argument's item when it resolves to an item def; otherwise {ARG} is empty.
		/// </summary>
		public static string GetTaskDescription(Task task)
		{
			if (task != null && taskTypeInfo.ContainsKey(task.Def.Type))
			{
				string argString = string.Empty;
				string arg = task.Def.Bucket.Argument;
				if (!string.IsNullOrEmpty(task.Def.Bucket.Argument))
				{
					var itemDef = ItemManager.GetItemDef(arg);
					if (itemDef != null)
					{
						argString = LocalizationUtils.Get(itemDef.DisplayNameId, null);
					}
				}

				string key = taskTypeInfo[task.Def.Type].TaskTypeDescId;
				var locParams = new Dictionary<string, string>()
				{
					{ "{QUANTITY}", task.TotalSize.ToString() },
					{ "{ARG}", argString }
				};
				return LocalizationUtils.Get(key, locParams);
			}

			return null;
		}

		public static string GetTaskTypeBadgeId(TaskDef taskDef)
		{
			if (taskDef != null && taskTypeInfo.ContainsKey(taskDef.Type))
			{
				return taskTypeInfo[taskDef.Type].BadgeId;
			}
			return null;
		}

		public static string GetTaskIcon(string taskId)
		{
			var taskDef = GetTaskDef(taskId);
			if (taskDef != null)
			{
				// Train, MPS and fishing tasks use fixed global icons, and every other type uses
				// the icon of the item named by the bucket argument.
				switch (taskDef.Type)
				{
					case TaskType.Trains:
						return GlobalsManager.Get<string>("icon-train");
					case TaskType.MPS:
						return GlobalsManager.Get<string>("icon-mewps");
					case TaskType.Fishing:
						return GlobalsManager.Get<string>("icon-fishing");
					default:
						return ItemManager.GetIconAssetKey(taskDef.Bucket.Argument);
				}
			}
			return null;
		}

		static object GetTaskObj(string taskDefId)
		{
			// Looks up the dotted path "tasks.<id>" in config and yields null when it is absent.
			return ((object)KittyDataManager.Config).Opt<object>("tasks." + taskDefId, x => x, null);
		}

		/// <summary>
		/// Walks the config tasks in random order and accepts at most one task per required
		/// difficulty, because each accepted difficulty is removed from difficultiesRequired. The
		/// caller's set is therefore changed. For example, a required set {easy, hard} yields at
		/// most two ids and leaves that set empty when both are found.
		/// </summary>
		public static List<string> GetTaskChoices(int level, HashSet<string> taskIdsToIgnore, HashSet<string> difficultiesRequired)
		{
			List<string> taskIds = new List<string>(); // actual tasks we have developed that have met the criteria

			var foundTasks = new HashSet<TaskType>(); // don't want two of the same type of task
			var foundItems = new HashSet<string>(); // don't want same items, either

			foreach (var kvp in Data.Get<Dictionary<string, object>>((object)KittyDataManager.Config, "tasks").Randomize())
			{
				if (taskIdsToIgnore.Contains(kvp.Key)) // don't suggest, since it was already suggested
					continue;

				var difficulty = Data.Get<string>(kvp.Value, "difficulty");
				if (!difficultiesRequired.Contains(difficulty)) // we need a representative from each difficulty level
					continue;

				int minLevel = Data.Get<int>(kvp.Value, "minlevel");
				int maxLevel = Data.Get<int>(kvp.Value, "maxlevel");
				// The level bounds are inclusive at both ends.
				if (level < minLevel)
					continue;
				if (level > maxLevel)
					continue;

				string arg = null;
				string type = Data.Get<string>(kvp.Value, "type");
				var taskType = EnumUtils.Parse<TaskType>(type, true);
				switch (taskType)
				{
					// Item-based tasks are rejected if their item was already chosen or cannot
					// currently be produced.
					case TaskType.Have:
					case TaskType.TurnIn:
					case TaskType.Harvest:
					case TaskType.Collect:
						arg = Data.Get<string>(kvp.Value, "bucket.argument");
						if (foundItems.Contains(arg)) // already suggested to use this item in another task
							continue;
						if (!GoodsManager.CanGoodBeProduced(arg))
							continue;
						break;
					// For these activity types only one task of each type is accepted.
					case TaskType.Trains:
					case TaskType.MPS:
					case TaskType.Fishing:
						if (foundTasks.Contains(taskType))
							continue;
						break;
				}

				// The indexer throws if the task's type has no tasktypeinfo entry. A task whose
				// type is gated by a quest is skipped until that quest is completed.
				string unlockQuestId = taskTypeInfo[taskType].QuestUnlockId;
				if (!string.IsNullOrEmpty(unlockQuestId) && !KittyQuestManager.IsQuestCompleted(unlockQuestId))
					continue;

				// mark it down as a valid task
				if (!taskDefs.ContainsKey(kvp.Key))
				{
					taskDefs.Add(kvp.Key, new TaskDef(kvp.Value));
				}
				difficultiesRequired.Remove(difficulty);
				foundTasks.Add(taskType);
				
				if (!string.IsNullOrEmpty(arg))
					foundItems.Add(arg);
				taskIds.Add(kvp.Key);
			}

			return taskIds;
		}

		/// <summary>
		/// Ids whose def cannot be found are left out of the result.
		/// </summary>
		public static Dictionary<TaskDifficulty, List<string>> GroupTasksByDifficulty(List<string> tasks)
		{
			Dictionary<TaskDifficulty, List<string>> groupedTasks = new Dictionary<TaskDifficulty, List<string>>();

			foreach(var task in tasks)
			{
				var taskDef = GetTaskDef(task);
				if (taskDef != null)
				{
					if (groupedTasks.ContainsKey(taskDef.Difficulty))
					{
						groupedTasks[taskDef.Difficulty].Add(task);
					}
					else
					{
						groupedTasks.Add(taskDef.Difficulty, new List<string>() { task });
					}
				}
			}

			return groupedTasks;
		}

		/// <summary>
		/// Returns the raw per-player object from the client's clan, or null when the client has no
		/// clan or the id is not a member.
		/// </summary>
		public static object GetClanPlayerData(string userID)
		{
			object data = null;
			if (ClientClanProxy != null && ClientClanProxy.Clan != null)
			{
				ClientClanProxy.Clan.players.TryGetValue(userID, out data);
			}

			return data;
		}

		public static DateTime GetPlayerJoinTime(string userId)
		{
			var playerData = GetClanPlayerData(userId);
			if (playerData != null)
			{
				// "joinedAt" holds milliseconds since the epoch; DateTime.MinValue is returned
				// when it is absent or the player is not found.
				return playerData.Opt<long, DateTime>("joinedAt", x => x.FromTimestampMS(), DateTime.MinValue);
			}

			return DateTime.MinValue;
		}

		public static bool IsClientOptedOut
		{
			get
			{
				object playerData = GetClanPlayerData(ServerIdentityManager.ClientIdentity);
				if (playerData == null)
				{
					return false;
				}

				return Data.Opt(playerData, "optedOut", false);
			}
		}

		/// <summary>
		/// Toggles "optedOut" on the client's clan player data and passes that same object to
		/// UpdateClanOp. Returns null when the client has no clan entry.
		/// </summary>
		public static UpdateClanOp CreateOptOutOp()
		{
			object clientClanData = GetClanPlayerData(ServerIdentityManager.ClientIdentity);
			if (clientClanData == null)
			{
				return null;
			}

			bool isOptedOut = Data.Opt(clientClanData, "optedOut", false);
			isOptedOut = !isOptedOut;
			Data.Set(clientClanData, "optedOut", isOptedOut);
			var clanOp = new UpdateClanOp(ClientClanProxy.Clan, ServerIdentityManager.ClientIdentity, (Dictionary<string, object>)clientClanData);
			return clanOp;
		}

		/// <summary>
		/// Fetched from ClientClanManager on every access, so each read reflects the current client
		/// clan.
		/// </summary>
		static ClanProxy ClientClanProxy { get { return ClientClanManager.ClientClanProxy(); } }
	}

}
