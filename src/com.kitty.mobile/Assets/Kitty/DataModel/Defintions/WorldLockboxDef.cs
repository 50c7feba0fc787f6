/*
 * Holds the world lockbox and friend chest settings, read from a dictionary passed in rather than
 * from a config path. Every value is read in the constructor and the setters are private, so an
 * instance does not change after it is built. A null dictionary leaves each property at its type
 * default: false, null, zero and TimeSpan.Zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using gs.data;

#pragma warning disable 1591
namespace Kitty.DataModel
{
	public class WorldLockboxDef
	{
		#region Paths
		public WorldLockboxDef(IDictionary<string, object> data)
		{
			// Without this check nothing is read, and the defaults listed in the overview are what
			// callers get.
			if (data != null)
			{
				Enabled = Data.Opt(data, ENABLED_PATH, false);
				CompletedQuestId = Data.Opt(data, COMPLETED_QUEST_ID_PATH, null as string);
				// Both interval values are stored as formatted strings and converted to a TimeSpan
				// by TimeUtils here.
				GlobalResetInterval = TimeUtils.FormattedTimeToTimeSpan(Data.Opt(data, GLOBAL_RESET_INTERVAL_PATH, null as string), true);
				FreeChestPercentChance = Data.Opt(data, FREE_CHEST_PERCENT_CHANCE_PATH, 0f);
				GemCost = Data.Opt(data, GEM_COST_PATH, 0);
				TimedRewardId = Data.Opt(data, TIMED_REWARD_ID_PATH, null as string);
				FriendChestCount = Data.Opt(data, FRIEND_CHEST_COUNT_PATH, 0);
				FriendChestSpawnPercentChance = Data.Opt(data, FRIEND_CHEST_SPAWN_PERCENT_CHANCE_PATH, 0f);
				FriendChestRefreshInterval = TimeUtils.FormattedTimeToTimeSpan(Data.Opt(data, FRIEND_CHEST_REFRESH_INTERVAL_PATH, null as string), true);
				FriendChestTimedRewardId = Data.Opt(data, FRIEND_CHEST_TIMED_REWARD_ID_PATH, null as string);
			}
		}

		private const string ENABLED_PATH = "e";
		private const string COMPLETED_QUEST_ID_PATH = "cqid";
		private const string GLOBAL_RESET_INTERVAL_PATH = "gri";
		private const string FREE_CHEST_PERCENT_CHANCE_PATH = "fpc";
		private const string GEM_COST_PATH = "gc";
		private const string TIMED_REWARD_ID_PATH = "trid";

		/// <summary>
		/// The friend chest keys all share the "fc-" prefix, which sets them apart from the general
		/// keys above.
		/// </summary>
		private const string FRIEND_CHEST_COUNT_PATH = "fc-c";
		private const string FRIEND_CHEST_SPAWN_PERCENT_CHANCE_PATH = "fc-spc";
		private const string FRIEND_CHEST_REFRESH_INTERVAL_PATH = "fc-ri";
		private const string FRIEND_CHEST_TIMED_REWARD_ID_PATH = "fc-trid";
		#endregion

		public bool Enabled {get; private set;}
		public string CompletedQuestId {get; private set;}
		public TimeSpan GlobalResetInterval {get; private set;}
		public float FreeChestPercentChance {get; private set;}
		public int GemCost {get; private set;}
		public string TimedRewardId {get; private set;}
		public int FriendChestCount {get; private set;}
		public float FriendChestSpawnPercentChance {get; private set;}
		public TimeSpan FriendChestRefreshInterval {get; private set;}
		public string FriendChestTimedRewardId {get; private set;}
	}
}
